/*
 * Tweens the color of the owner's tk2dSprite, doing nothing if there is none. The default goes
 * from transparent white to opaque white, and stopping restores the t = 0 color.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("Sprite/Tween Color")]

	public class TweenSpriteColorFluxEvent : FTweenEvent<FTweenColor>
	{
		protected tk2dSprite _sprite;

		public TweenSpriteColorFluxEvent()
		{
		}

		protected override void OnInit()
		{
			base.OnInit();
			_sprite = Owner.GetComponent<tk2dSprite>();
		}

		protected override void SetDefaultValues()
		{
			if (_tween == null)
			{
				_tween = new FTweenColor(new Color(1f, 1f, 1f, 0f), Color.white);
			}
		}

		protected override void ApplyProperty(float t)
		{
			if (_sprite)
			{
				Color value = _tween.GetValue(t);
				_sprite.color = value;
			}
		}

		protected override void OnStop()
		{
			ApplyProperty(0f);
		}
	}
}
