// Stand-in for Unity's UnityEngine.Assertions namespace: HeroBrain.Update.cs names it in a using line and
// calls nothing in it; this empty Assert class makes the namespace exist.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
