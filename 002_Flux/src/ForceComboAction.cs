using UnityEngine;
using Spine;

public class ForceComboAction : AttackAction {

	public const string Name = "ForceCombo";
	
	private int startingDirection = 0;

	/// <summary>
	/// A fudge factor of 1 means no slack is added to the attack distance, so attacks fire more
	/// readily.
	/// </summary>
	public ForceComboAction(EnemyBrain parent, bool followPlayer=true, bool facePlayer=true) : base(parent, followPlayer, facePlayer) {
		this.actionType = QueuedActionType.Combat;
		this.attackDistanceFudgeFactor = 1f; // attacks happen more often
	}
	
	public override string GetName() {
		return ForceComboAction.Name;
	}
	
	public override void Tick(float deltaTime) {
		base.Tick(deltaTime);
		
		// Lock in the player's x-axis.
		if (!this.facePlayer && this.started && this.startingDirection!=0 && !this.complete) {
			this.brain.ForceDirection(this.startingDirection);
		}
	}
	
	/// <summary>
	/// Left empty on purpose: damage never interrupts this action.
	/// </summary>
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force) {
		// This cannot be stopped.
	}
	
	public override void OnAttackSuccess(GameObject target) {
		// We don't need this since we know we will perform the full attack.
	}
	
	protected override void StartAttack() {
		base.StartAttack();
		
		// Calculate lunge indefinite distance stop.
		if (!this.complete) {
			// Turning off lunge.
			this.attackNumber++;
			// Marking a hit up front stops the base lunge from waiting for contact.
			this.hasHit = true;
			
			// Tick needs to know the player x even if !this.facePlayer.
			if (this.startingDirection==0) {
				this.startingDirection = this.brain.Direction;
			}
			
			float dist = Mathf.Abs(this.brain.transform.position.x - this.brain.Target.position.x);
			
			// Always use lunge. So we can guarantee attack range is within limits.
			if (this.attackData!=null && this.attackData.maxLungeDistance>0) {
				this.lunge = true;
				this.attackTrack = null;
				
				// Cycle through tracks until we find ours.
				int index = 0;
				// Assumes a track playing attackData.animName exists; otherwise the search walks
				// past the last track and fails on a null entry.
				while (this.attackTrack==null) {
					Spine.TrackEntry track = this.brain.enemyAnimation.spineAnimation.state.GetCurrent(index);
					if (track.Animation.Name==this.attackData.animName) {
						this.attackTrack = track;	
					}
					
					index++;
				}
			}
		}
	}
}
