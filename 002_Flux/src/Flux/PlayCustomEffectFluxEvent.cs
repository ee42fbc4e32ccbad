/*
 * When triggered, this creates every CustomActionData effect of effectType with Start trigger time
 * on the owner's object, passing the owner as well.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Effects/Play Custom Effect")]
    public class PlayCustomEffectFluxEvent : FEvent
    {
        [SerializeField]
        private CustomActionData.ActionDataType effectType = CustomActionData.ActionDataType.Attack1;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            CustomActionData.CreateAllActionEffects(Owner.gameObject, effectType, ActionEffectData.TriggerTime.Start, Owner);
        }
    }
}
