// Stand-in for the Master Audio plug-in's PersistentAudioSettings: the music and mixer volume settings the game hands it, kept for the run.
namespace DarkTonic.MasterAudio
{
	public static class PersistentAudioSettings
	{
		public static float MusicVolume { get; set; } = 1f;

		public static float MixerVolume { get; set; } = 1f;
	}
}
