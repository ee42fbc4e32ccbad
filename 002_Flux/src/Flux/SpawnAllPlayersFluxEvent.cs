/*
 * When triggered, this has LevelController spawn all players. It passes _autoFollow first, then
 * _snapToPlayers, then true.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Character/Spawn All Players")]
    public class SpawnAllPlayersFluxEvent : FEvent
    {
        [SerializeField]
        [Tooltip("True to snap the camera to the players who just spawned")]
        private bool _snapToPlayers = false;
        [SerializeField]
        [Tooltip("True to automatically set the players to be followed by the camera")]
        private bool _autoFollow = false;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            LevelController.Instance.SpawnAllPlayers(_autoFollow, _snapToPlayers, true);
        }
    }
}
