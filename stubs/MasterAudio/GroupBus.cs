// Stand-in for the Master Audio plug-in's GroupBus: a named bus and its volume.
namespace DarkTonic.MasterAudio
{
	public class GroupBus
	{
		public string busName;
		public float volume = 1f;
	}
}
