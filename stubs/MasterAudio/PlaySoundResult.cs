// Stand-in for the Master Audio plug-in's PlaySoundResult: what a PlaySound call did (no variation when nothing played).
namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		public bool SoundPlayed;
		public SoundGroupVariation ActingVariation;
	}
}
