/*
 * Tweens the clip rectangle of the owner's tk2dClippedSprite, with a Vector4's x, y, z and w
 * carrying x, y, width and height. The default tween is the full rect (0, 0, 1, 1) at both ends,
 * so it changes nothing until edited. Stopping reapplies t = 0.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("Sprite/Tween Clipping")]

	public class TweenSpriteClippingFluxEvent : FTweenEvent<FTweenVector4>
	{
		protected tk2dClippedSprite _sprite;

		public TweenSpriteClippingFluxEvent()
		{
		}

		protected override void OnInit()
		{
			base.OnInit();
			_sprite = Owner.GetComponent<tk2dClippedSprite>();
		}

		protected override void SetDefaultValues()
		{
			if (_tween == null)
			{
				_tween = new FTweenVector4(new Vector4(0f, 0f, 1f, 1f), new Vector4(0f, 0f, 1f, 1f));
			}
		}

		protected override void ApplyProperty(float t)
		{
			if (_sprite)
			{
				Vector4 value = _tween.GetValue(t);
				Rect rect = _sprite.ClipRect;
				rect.x = value.x;
				rect.y = value.y;
				rect.width = value.z;
				rect.height = value.w;
				_sprite.ClipRect = rect;
			}
		}

		protected override void OnStop()
		{
			ApplyProperty(0f);
		}
	}
}
