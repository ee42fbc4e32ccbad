/*
 * Tweens the color of the owner's tk2dTextMesh, doing nothing if there is none. The default goes
 * from transparent white to opaque white, and stopping restores the t = 0 color.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("Text Mesh/Tween Color")]

	public class TweenTextMeshColorFluxEvent : FTweenEvent<FTweenColor>
	{
		protected tk2dTextMesh _text;

		public TweenTextMeshColorFluxEvent()
		{
		}

		protected override void OnInit()
		{
			base.OnInit();
			_text = Owner.GetComponent<tk2dTextMesh>();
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
			if (_text)
			{
				Color value = _tween.GetValue(t);
				_text.color = value;
			}
		}

		protected override void OnStop()
		{
			ApplyProperty(0f);
		}
	}
}
