// Stand-in for Unity's UnityEngine.Assertions namespace: HeroBrain.2.cs names it in a using line and
// calls nothing in it; this empty Assert class makes the namespace exist.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
