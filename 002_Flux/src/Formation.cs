/*
 * Coordinates a group of enemy units as one formation around a shared destination near their
 * common target. Each Update drops destroyed units, destroys the formation once fewer than
 * minUnits remain, and tops up per-slot jitter. It then runs UpdateTarget, UpdateUnitPosition,
 * UpdateOffsets and SelectActions in that order, because each step reads what the one before it
 * wrote. SelectActions runs a state machine over SoldierState and calls GatherUnits or MoveToward
 * to pick a new destination. Units read their slot through GetOffset and an action hint through
 * GetSuggestedAction; subclasses override UpdateOffsets and GetMaxBoundsX to change the layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class Formation : MonoBehaviour {

	public enum SoldierState {
		Idle,
		Forming,
		Approaching,
		Resting
	}

	public const string ActionAttack = "attack";
	public const string ActionBlock = "block";
	public const string ActionRetreat = "retreat";
	public const string ActionCircle = "circle";
	
	public float maxFormUpDistance = 10f;
	public float minFormUpDistance = 2f;
	public float maxFormUpWaitTime = 5f;
	public float formUpSpeedBoost = 1f;
	public float randomOffset = 0.25f;
	
	/// <summary>
	/// Below this live unit count, Update raises OnClearFormation and destroys the formation's
	/// GameObject; restMinCountdown and restMaxCountdown bound the random Resting duration.
	/// </summary>
	public int minUnits = 3;
	public float restMinCountdown;
	public float restMaxCountdown;
	
	public bool rotateFallen = true;

	public bool controllerActive = true;

	public event System.Action OnClearFormation;
	
	protected float speedBoost = 1f;
	
	protected Formation.SoldierState soldierState = Formation.SoldierState.Idle;
	/// <summary>
	/// A unit's index picks both its slot in UpdateOffsets and its jitter in randomOffsets, so
	/// swapping indices swaps slots.
	/// </summary>
	protected List<GameObject> units = new List<GameObject>();
	
	protected Dictionary<GameObject, Vector3> offsets = new Dictionary<GameObject, Vector3>();
	protected Dictionary<GameObject, string> actions = new Dictionary<GameObject, string>();
	
	protected Vector3 destination = Vector3.zero;
	protected Vector3 unitPosition = Vector3.zero;
	protected Bounds unitBounds = new Bounds(Vector3.zero, Vector3.zero);

	protected float idleTime = 0f;
	protected float restTime = 0f;
	protected float travelUpdateTime = 0f;
	protected float travelOffsetDist = 0f;
	protected float standingTime = 0f;
	protected float formUpWaitTime = 0f;
	
	protected Transform target;
	
	/// <summary>
	/// One jitter per slot index, only ever appended in Update, so a slot keeps its jitter as units
	/// come and go.
	/// </summary>
	protected List<Vector3> randomOffsets = new List<Vector3>();
	
	public Formation.SoldierState CurrentState {
		get {
			return this.soldierState;
		}
	}
	
	public Vector3 Destination {
		get {
			return this.destination;
		}
	}
	
	public float WalkSpeedBoost {
		get {
			return this.speedBoost;
		}
	}

	public void AddUnit(GameObject obj) {
		// Duplicates are ignored, so a unit holds at most one slot.
		if (!this.units.Contains(obj)) {
			this.units.Add(obj);
		}
	}
	
	public Vector3 GetOffset(GameObject obj) {
		Vector3 offset = Vector3.zero;
		
		this.offsets.TryGetValue(obj, out offset);
		
		return offset;
	}
	
	public string GetSuggestedAction(GameObject obj) {
		string action = string.Empty;
		
		// On a miss TryGetValue overwrites action with null, so a unit with no entry gets null
		// rather than an empty string.
		this.actions.TryGetValue(obj, out action);
		
		return action;
	}
	
	public void RemoveSuggestedAction(GameObject obj) {
		// Keeps the key with an empty value, the same value GatherUnits writes when it clears
		// actions.
		this.actions[obj] = string.Empty;
	}
	
	public virtual void NotifyDeath(GameObject obj) {
		// Gather everyone around the player, in circle formation.
		this.GatherUnits(true, true);
	}
	
	public virtual void NotifyBlocked(GameObject obj) {}

	public virtual void NotifyFall(GameObject obj) {
		// Swaps list positions between the fallen unit and the nearest unit that is not falling,
		// airborne or floored, so the upright unit takes the fallen slot and the attack hint. The
		// formation re-gathers unless it is already Forming. If rotateFallen is off or no
		// candidate exists, nothing changes.
		if (this.rotateFallen) {
			GameObject other = null;
			float otherDist = float.MaxValue; // Get closest to fallen.
			// Try to find an up'd exchange.
			for (int i=0; i<this.units.Count; i++) {
				if (this.units[i]!=obj) {
					EnemyBrain brain = this.units[i].GetComponent<EnemyBrain>();
					float dist = Vector3.Distance(obj.transform.position, this.units[i].transform.position);
					if (brain!=null && !brain.IsFalling && !brain.IsAirborn && !brain.IsFloored) {
						// This is a valid exchange.
						if (other==null || dist<otherDist) {
							other = this.units[i];
							otherDist = dist;
						}
					}
				}
			}
			
			// If we have a valid other, swap data.
			if (other!=null) {
				Debug.Log ("Swapping formation");
				int indexA = this.units.IndexOf(obj);
				int indexB = this.units.IndexOf(other);
				
				this.units[indexA] = other;
				this.units[indexB] = obj;
				
				// Swap new attacker into attack.
				this.actions[other] = Formation.ActionAttack;
				
				// Recalc.
				if (this.soldierState != SoldierState.Forming) {
					this.GatherUnits(true, false);
				}
			}
		}
	}
	
	void Start() {
		// Around player.
		this.GatherUnits(true, false);
	}
	
	void Update() {
		// Clear missing.
		for (int i=0; i<this.units.Count;) {
			if (this.units[i]==null) {
				this.units.RemoveAt(i);
			}
			else {
				i++;
			}
		}
		
		// Check min.
		if (this.units.Count<this.minUnits) {
			if (OnClearFormation != null) {
				OnClearFormation();
			}
			GameObject.Destroy(this.gameObject);
			return;
		}
		
		// Check count.
		if (this.randomOffsets.Count<this.units.Count) {
			for (int i=this.randomOffsets.Count; i<this.units.Count; i++) {
				// Each new slot gets plus or minus randomOffset on x and on z independently; with
				// the default 0.25 it might get (-0.25, 0, 0.25).
				this.randomOffsets.Add(new Vector3((Random.value<0.5f)?-this.randomOffset:this.randomOffset, 0f, (Random.value<0.5f)?-this.randomOffset:this.randomOffset));
			}
		}
		
		// Pick a target.
		this.UpdateTarget();
		
		// Calculate average unit position.
		this.UpdateUnitPosition();
		
		// Calculate spread.
		this.UpdateOffsets();
		
		// Select actions.
		this.SelectActions();

		this.transform.position = this.unitPosition;
	}
	
	private void UpdateTarget() {
		this.target = null;
		for (int i=0; i<this.units.Count; i++) {
			EnemyBrain brain = this.units[i].GetComponent<EnemyBrain>();
			if (brain!=null && brain.Target!=null) {
				this.target = brain.Target;
				break;
			}
		}
	}
	
	/// <summary>
	/// Stores the average position and the axis-aligned box around all units. With no units,
	/// unitPosition is zero and unitBounds keeps its previous value.
	/// </summary>
	private void UpdateUnitPosition() {
		
		// Minimum positions.
		
		this.unitPosition = Vector3.zero;
		Vector3 min = Vector3.one * float.MaxValue;
		Vector3 max = Vector3.one * float.MinValue;
		for (int i=0; i<this.units.Count; i++) {
			this.unitPosition += this.units[i].transform.position;
			if (this.units[i].transform.position.x < min.x) {
				min.x = this.units[i].transform.position.x;
			}
			if (this.units[i].transform.position.y < min.y) {
				min.y = this.units[i].transform.position.y;
			}
			if (this.units[i].transform.position.z < min.z) {
				min.z = this.units[i].transform.position.z;
			}
			if (this.units[i].transform.position.x > max.x) {
				max.x = this.units[i].transform.position.x;
			}
			if (this.units[i].transform.position.y > max.y) {
				max.y = this.units[i].transform.position.y;
			}
			if (this.units[i].transform.position.z > max.z) {
				max.z = this.units[i].transform.position.z;
			}
		}
		if (this.units.Count>0) {
			this.unitPosition /= this.units.Count;
			// Pad vertical height to give air room.
			if (max.y-min.y<0.5f) {
				// This widens a thin box so it can contain a destination at a slightly different
				// height. For example, heights 1.0 and 1.2 give a span of 0.2 and a delta of 0.3,
				// so the box becomes 0.85 to 1.35, a span of 0.5.
				float delta = 0.5f - (max.y-min.y);
				max.y += delta * 0.5f;
				min.y -= delta * 0.5f;
			}
			this.unitBounds.SetMinMax(min, max);
		}
	}
	
	/// <summary>
	/// Fastest speed of any unit; zero means every unit is standing still, which SelectActions
	/// counts as standing time.
	/// </summary>
	private float GetUnitSpeed() {
		float speed = 0f;
		for (int i=0; i<this.units.Count; i++) {
			EnemyBrain brain = this.units[i].GetComponent<EnemyBrain>();
			if (brain!=null) {
				speed = Mathf.Max(speed, brain.Speed);
			}
		}
		return speed;
	}
	
	/// <summary>
	/// Steps outward from the target in 0.5 increments up to minFormUpDistance, starting on the
	/// side the formation stands. Each step near the nav mesh sets destination, enters Forming and
	/// resets the 2 second retarget timer, so the last valid step wins. After the first hit, the
	/// direction turns to point from the target toward that nav point. Unlike GatherUnits, it does
	/// no camera clamp and clears no actions.
	/// </summary>
	protected virtual void MoveToward(){
		if (this.target!=null) {
			// Select travel destination.
			const float travelStep = 0.5f;
			float dist = this.minFormUpDistance;
			Vector3 dir = (this.transform.position.x>this.target.position.x)?Vector3.right:-Vector3.right;
			Vector3 vec = this.target.position;
			for (float i=0f; i<dist; i+= travelStep) {
				// Start out past target.
				vec += dir * travelStep;
				Vector3 nearestVec = Vector3.zero;
				if (NavUtils.GetNearestPosition(vec, travelStep, int.MaxValue, out nearestVec)) {
					// Angle toward target.
					this.destination = vec;
					this.soldierState = SoldierState.Forming;
					this.travelUpdateTime = 2f;
					// redirect for now
					dir = (nearestVec-this.target.position).normalized;
				}
			}
		}
	}
	
	protected virtual void GatherUnits(bool restrictToCamera=true, bool useMaxDist=false) {
		if (this.target!=null) {
			// Select travel destination.
			const float travelStep = 0.5f;
			// For example, with the target at x 10, the formation at x 4, min 2 and max 10, dist
			// is 6. That gives twelve steps, and the last one lands 6 units out.
			float dist = useMaxDist ? this.maxFormUpDistance : Mathf.Max(this.minFormUpDistance, Mathf.Min(this.maxFormUpDistance, Mathf.Abs(this.target.position.x-this.transform.position.x)));
			Vector3 dir = (this.transform.position.x>this.target.position.x)?Vector3.right:-Vector3.right;
			Vector3 vec = this.target.position;
			for (float i=0f; i<dist; i+= travelStep) {
				// Start out past target.
				vec += dir * travelStep;
				Vector3 nearestVec = Vector3.zero;
				if (NavUtils.GetNearestPosition(vec, travelStep, int.MaxValue, out nearestVec)) {
					// GetCameraBounds gives the x range as (min, max). The clamped vec carries
					// into later steps, so the search keeps going from the camera edge.
					if (restrictToCamera && CameraSystem.Instance!=null) {
						Vector2 camBounds = CameraSystem.Instance.GetCameraBounds();
						if (vec.x<camBounds.x) {
							vec.x = camBounds.x;
						}
						else if (vec.x>camBounds.y) {
							vec.x = camBounds.y;
						}
					}
					// Angle toward target.
					this.formUpWaitTime = 0f;
					this.destination = vec;
					this.soldierState = SoldierState.Forming;
					this.travelUpdateTime = 2f;
					// redirect for now
					dir = (nearestVec-this.target.position).normalized;
				}
			}
		
			// Clear actions.
			for (int i=0; i<this.units.Count; i++) {
				this.actions[this.units[i]] = string.Empty;
			}
		}
	}

	protected virtual void SelectActions() {
		if (this.target!=null) {
			
			// Horizontal and depth distance from the formation's centre to the target.
			float dist = (this.target==null)?0f:Mathf.Abs(this.target.position.x-this.transform.position.x);
			float zDist = (this.target==null)?0f:Mathf.Abs(this.target.position.z-this.transform.position.z);
			
			float delta = TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			
			// Don't stand around too long.
			if (this.GetUnitSpeed()>0f) {
				// Reset standing time.
				this.standingTime = 0f;
			}
			else {
				// Inc standing time.
				this.standingTime += delta;
			}

			// Abort formation to recover hero.
			HeroBrain heroBrain = this.target.GetComponent<HeroBrain>();
			// While the hero is in any control state other than Normal, Grappling or Blocking, the
			// formation is held in Resting with 0.1 s left. As soon as the hero recovers, the
			// Resting branch re-gathers or moves.
			if (heroBrain!=null && heroBrain.CurrentState!=HeroBrain.ControlState.Normal && heroBrain.CurrentState!=HeroBrain.ControlState.Grappling && heroBrain.CurrentState!=HeroBrain.ControlState.Blocking) {
				this.soldierState = SoldierState.Resting;
				this.restTime = 0.1f;
			}

			// Check distance.
			if (this.soldierState==SoldierState.Forming) {
				// Boosts speed while Forming if the group is farther than maxFormUpDistance, or is
				// nearer the target on x than the destination is.
				if (dist>this.maxFormUpDistance || dist<Mathf.Abs(this.target.position.x-this.destination.x)) {
					this.speedBoost = this.formUpSpeedBoost;
				}
				else {
					this.speedBoost = 1f;
				}
			}
			else {
				this.speedBoost = 1f;
			}

			if (this.soldierState==SoldierState.Idle) {
				this.GatherUnits(true, false);
			}
			else if (this.soldierState==SoldierState.Forming) {
				this.travelUpdateTime -= delta;
				this.formUpWaitTime += delta;
				// Arrival means the destination lies inside the unit box, and either the box is no
				// wider than GetMaxBoundsX or maxFormUpWaitTime has passed. Without the timeout, a
				// spread-out group could keep forming forever.
				if (unitBounds.Contains(this.destination) && (unitBounds.size.x<=this.GetMaxBoundsX() || this.formUpWaitTime>=this.maxFormUpWaitTime)) {
					this.formUpWaitTime = 0f;
					this.speedBoost = 1f;
					this.restTime = Random.Range(this.restMinCountdown, this.restMaxCountdown);
					this.soldierState=SoldierState.Resting;
				}
				else if (this.travelUpdateTime<=0f) {
					this.GatherUnits(true, false);
				}
			}
			else if (this.soldierState==SoldierState.Approaching) {
				this.travelUpdateTime -= delta;
				// Done approaching.
				if (this.unitBounds.Contains(this.destination)) {
					this.restTime = Random.Range(this.restMinCountdown, this.restMaxCountdown);
					this.soldierState=SoldierState.Resting;
				}
				else if (Vector3.Distance(this.unitPosition, this.destination)>maxFormUpDistance) {
					this.GatherUnits(true, true);
				}
				else if (this.travelUpdateTime<=0f) {
					this.MoveToward();
				}
			}
			else if (this.soldierState==SoldierState.Resting) {
				this.restTime -= delta;
				if (this.restTime<=0f) {
					// Check for radius.
					if (Vector3.Distance(this.unitPosition, this.destination)>maxFormUpDistance) {
						this.GatherUnits(true, true);
					}
					else {
						this.MoveToward();
					}
				}
			}
		}
	}
	
	protected virtual void UpdateOffsets() {
		
		// Get navbounds of destination.
		bool valid = false;
		float minDepth = 0f;
		float maxDepth = 0f;
		// If the depth query fails, minDepth and maxDepth stay 0. The clamp below then sets every
		// offset.z to minus destination.z.
		if (NavUtils.GetNavDepth(this.destination, int.MaxValue, 0.1f, out minDepth, out maxDepth)) {
			valid = true;
		}

		float z = 1f;
		// Calculate offsets so soldiers can set destinations and avoid each other.
		for (int i=0; i<this.units.Count; i++) {
			float x = 0f;
			// Three units per column; for example, unit 4 goes to column 1, row 1, giving x 1
			// (mirrored by target side) and z -1 + 1 = 0, plus jitter.
			int cur = i/3;
			// One column per three units.
			x = 1f*cur;
			// wedge formation, switches shield position when hero is left or right of the line
			Vector3 offset = Vector3.zero;
			offset.x = ((this.target!=null&&this.target.position.x>this.transform.position.x)?-1f:1f)*x+randomOffsets[i].x;
			offset.z = (-z) + (i%3) +randomOffsets[i].z;

			// Avoid stuff.
			if (this.destination.z+offset.z < minDepth) {
				offset.z = minDepth-this.destination.z;
			}
			else if (this.destination.z+offset.z > maxDepth) {
				offset.z = maxDepth-this.destination.z;
			}
			
			this.offsets[this.units[i]] = offset;
		}
	}
	
	protected virtual float GetMaxBoundsX() {
		// Uses integer division; for example, 7 units give 1 + 2 = 3 columns and a width of 4.5.
		return (1f+this.units.Count/3) * 1.5f; // visual overshoot
	}
	
	void OnDrawGizmosSelected() {
		// White shows the destination, green the GetMaxBoundsX width, red the actual unit box, and
		// blue each unit's slot.
		Gizmos.color=Color.white;
		Gizmos.DrawWireSphere(this.destination, 0.25f);
		Gizmos.DrawLine(this.transform.position, this.destination);
		
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(this.unitBounds.center, 
			Vector3.right * this.GetMaxBoundsX() +
			Vector3.forward * this.unitBounds.size.z);
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine(this.unitPosition, destination);
		Gizmos.DrawWireCube(this.unitBounds.center, this.unitBounds.size);
		
		Gizmos.color = Color.blue;
		for (int i=0; i<this.units.Count; i++) {
			Gizmos.DrawWireSphere(this.destination + this.offsets[this.units[i]], 0.2f);
		}
	}
}
