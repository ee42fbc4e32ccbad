/*
 * Tweens the color of the owner's UI Graphic, doing nothing if there is none. The default goes
 * from transparent white to opaque white, and stopping restores the t = 0 color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Flux
{
	[FEvent("Sprite/Unity Sprite Tween Color")]

	public class TweenUnitySpriteColorFluxEvent : FTweenEvent<FTweenColor>
	{
		protected Graphic _sprite;

		public TweenUnitySpriteColorFluxEvent()
		{
		}

		protected override void OnInit()
		{
			base.OnInit();
			_sprite = Owner.GetComponent<Graphic>();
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
