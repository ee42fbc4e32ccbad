/*
 * Gives the heavy legionnaire a charge in place of the usual block reaction. It charges when the
 * hero is within 1.5 × the charge distance on x and the attack distance on z, the cooldown has
 * passed, and the hero is not floored. Otherwise the base reaction applies.
 */
using UnityEngine;

public class RomanHeavyLegionnaireBrain : RomanLegionnaireBrain
{
	public RomanHeavyLegionnaireBrain() : base()
	{

	}

	protected override void Start()
	{
		base.Start();

		// The reaction check reaches half a unit beyond the charge's x reach.
		this.blockReactionCheckDistance = this.chargeActionData.maxAttackDistanceX + 0.5f;
	}

	protected override bool OnBlockingReaction(float dx, float dz, HeroBrain targetBrain)
	{
		if (dx <= this.chargeMaxDistance * 1.5f && dz <= this.maxAttackDistanceZ * 1.5f
				&& Time.time - this.lastChargeTime >= this.chargeCooldown && targetBrain != null && !targetBrain.IsFloored)
		{
			if (this.utteranceCoroutine != null)
			{
				StopCoroutine(this.utteranceCoroutine);
			}
			this.utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Misc, "charge", 0.4f));
			
			this.lastChargeTime = Time.time;

			if (this.chargeActionData.attackZone != null)
			{
				// Clearing the excluded sources lets the new charge hit every source again.
				this.chargeActionData.attackZone.excludedSources.Clear();
			}
            this.currentActions.Add(new RomanChargeAction(this, 5));

			this.soldierState = SoldierState.Charging;
			return true;
		}

		return base.OnBlockingReaction(dx, dz, targetBrain);	
	}
}
