// Stand-in for X-WeaponTrail's trail (no renderer): whether the trail shows, and a smooth stop that ends it after the fade time.
using UnityEngine;

namespace Xft
{
	public class XWeaponTrail : MonoBehaviour
	{
		private bool showing;
		private float stopTime = -1f;

		public void Activate()
		{
			showing = true;
			stopTime = -1f;
		}

		public void Deactivate()
		{
			showing = false;
			stopTime = -1f;
		}

		public void StopSmoothly(float fadeTime)
		{
			if (showing && stopTime < 0f)
				stopTime = Time.time + fadeTime;
		}

		void Update()
		{
			if (stopTime >= 0f && Time.time >= stopTime)
				Deactivate();
		}
	}
}
