/*
 * When triggered, this copies _restriction into restrictToCamera on every non-null player hero
 * held by LevelController. _restrict is only used to check for a mismatch and log a warning.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Character/Restrict Players")]
    public class RestrictPlayersFluxEvent : FEvent
    {
        [SerializeField]
        [Tooltip("If true players are locked to the camera bounds")]
        private bool _restrict = true;
        [SerializeField]
        [Tooltip("Set to left, right, or both to restrict players to camera bounds and Off to unrestrict.")]
        private HeroBrain.CameraRestriction _restriction = HeroBrain.CameraRestriction.Both;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            // A warning is logged when _restrict is true but the restriction is Off, or when it is
            // false but the restriction is any side. For example, false with Both warns, but Both
            // is still applied.
            if (_restrict && _restriction == HeroBrain.CameraRestriction.Off ||
                    !_restrict && _restriction != HeroBrain.CameraRestriction.Off)
            {
                Debug.LogWarning("RestrictPlayersFluxEvent: new camera restriction setting is out of sync with old setting", this.gameObject);
            }

            // Without a LevelController instance, no player is changed.
            if (LevelController.Instance != null)
            {
                for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
                {
                    HeroBrain hero = LevelController.Instance.players[i];
                    if (hero != null)
                    {
                        hero.restrictToCamera = _restriction;
                    }
                }
            }
        }
    }
}
