// Stand-in for Unity's WrapMode: how a curve or animation goes on past its ends.
namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}
}
