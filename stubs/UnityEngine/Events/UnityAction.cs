// Stand-in for Unity's UnityAction delegates: the callbacks a UnityEvent holds.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
}
