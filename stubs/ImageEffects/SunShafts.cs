// Stand-in for Unity Standard Assets' SunShafts effect (no renderer): its intensity.
namespace UnityStandardAssets.ImageEffects
{
	public class SunShafts : PostEffectsBase
	{
		public float sunShaftIntensity = 1f;
	}
}
