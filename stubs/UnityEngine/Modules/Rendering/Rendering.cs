// Stand-in for Unity's UnityEngine.Rendering namespace: three files name it in a using line and use
// none of its types; this one type makes the namespace exist.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}
}
