/*
 * When triggered, this has the owner's EnemyBrain pick the slot for _slot and dismember it with
 * _force. If _preventDespawn is set, a list is handed to Dismember by ref, and every piece it
 * returns is kept around. Each Projectile and Weapon lifetime in the piece is set to
 * float.MaxValue, and each TimedDestroy is disabled. Without an EnemyBrain, or if no slot is
 * selected, nothing happens.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Flux
{
    [FEvent("Character/Dismember")]
    public class DismemberFluxEvent : FEvent
    {
        [SerializeField]
        [Tooltip("Which slot is being dismembered")]
        private GoreSlotType _slot = GoreSlotType.Neck;
        [SerializeField]
        [Tooltip("The force applied to the dismembered pieces")]
        private Vector3 _force = Vector3.zero;
        [SerializeField]
        [Tooltip("True to stop the dismemberment from despawning")]
        private bool _preventDespawn = false;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            EnemyBrain brain = Owner.GetComponent<EnemyBrain>();
            if (brain != null)
            {
                // The enum value is cast to int to pick the slot.
                DismemberSlot slot = brain.SelectDismemberSlot((int)_slot, string.Empty, false);
                if (slot != null)
                {
                    // The list stays null unless pieces must be kept, so the read-back loop below
                    // only runs on a list created here.
                    List<GameObject> dismembers = null;
                    if (_preventDespawn)
                    {
                        dismembers = new List<GameObject>();
                    }

                    brain.Dismember(slot, _force, ref dismembers, true);

                    if (_preventDespawn)
                    {
                        for (int i = 0; i < dismembers.Count; ++i)
                        {
                            // GetComponentsInChildren also includes components on the piece's own
                            // root object.
                            Projectile[] proj = dismembers[i].GetComponentsInChildren<Projectile>();
                            for (int j = 0; j < proj.Length; ++j)
                            {
                                proj[j].lifetime = float.MaxValue;
                            }

                            Weapon[] weps = dismembers[i].GetComponentsInChildren<Weapon>();
                            for (int j = 0; j < weps.Length; ++j)
                            {
                                weps[j].lifetime = float.MaxValue;
                            }

                            TimedDestroy[] td = dismembers[i].GetComponentsInChildren<TimedDestroy>();
                            for (int j = 0; j < td.Length; ++j)
                            {
                                td[j].enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
