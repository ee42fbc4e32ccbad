using UnityEngine;
using DarkTonic.MasterAudio;

namespace Flux
{
    /// <summary>
    /// Plays a Master Audio sound once when triggered: 2D with no source, 3D following the source
    /// otherwise.
    /// </summary>
    [FEvent("Audio/Play Master Audio")]
    public class MasterAudioFluxEvent : FEvent
    {
        [SerializeField]
        private string _soundName = string.Empty;                // This is the name of the sound to play (must be in a Master Audio group)
        [SerializeField]
        private float _volume = 1.0f;                            // This is the relative volume of the sound
        [SerializeField]
        [Tooltip("If not null the sound is played at this transform")]
        private Transform _source;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            // An empty sound name makes the event play nothing.
            if (string.IsNullOrEmpty(_soundName))
            {
                return;
            }

            if (_source == null)
            {
                MasterAudio.PlaySound(_soundName, _volume);
            }
            else
            {
                // The sound is played at the source transform.
                MasterAudio.PlaySound3DAndForget(_soundName, _source, true, _volume);
            }
        }
    }
}
