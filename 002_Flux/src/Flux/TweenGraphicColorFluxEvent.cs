/*
 * Tweens the color of the owner's UI Graphic over the event, doing nothing if there is none. With
 * no tween set, it defaults from transparent white to opaque white. Stopping restores the t = 0
 * color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Flux
{
	[FEvent("UI/Tween Graphic Color")]

	public class TweenGraphicColorFluxEvent : FTweenEvent<FTweenColor>
	{
		protected Graphic _graphic;

		public TweenGraphicColorFluxEvent()
		{
		}

		protected override void OnInit()
		{
			base.OnInit();
			_graphic = Owner.GetComponent<Graphic>();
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
			if (_graphic)
			{
				Color value = _tween.GetValue(t);
				_graphic.color = value;
			}
		}

		protected override void OnStop()
		{
			ApplyProperty(0f);
		}
	}
}
