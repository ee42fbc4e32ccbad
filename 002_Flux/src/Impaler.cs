/*
 * Pins one enemy at a time to this object and plays its kill sequence. Impale claims the single
 * slot in currentImpaled, shuts down the enemy's navigation, AI and damage zones, and zeroes its
 * health. It then tweens the enemy to the impale point, and the tween's completion calls
 * OnImpaleComplete to snap it in place, credit the kill and shake the camera. Update fires the
 * arrival sound and effects once, makes the overlap object follow the despawner's blinking, and
 * frees the slot after the enemy is dead and enough time has passed. Awake builds the world bounds
 * used by the containment tests and registers with AIBlackboard, and OnDestroy unregisters.
 */
using UnityEngine;

public class Impaler : MonoBehaviour
{
	public Transform impaleRoot;
	public string[] impaledSoundNames;
	public Transform effectTarget;
	public GameObject overlapObject;
	public tk2dSpriteAnimator bloodObject;
	public Vector3 impaledPosition;
	public Vector3 impaledRotation;
	/// <summary>
	/// Local-space direction; ImpaleDirection rotates it by this object's rotation and normalizes
	/// it.
	/// </summary>
	public Vector3 impaleDir = Vector3.right;
	public float impaleRootRadius = 1;
	public float impaledSoundDistance = 1;

	public int scorePerKill = 10;

	protected GameObject currentImpaled;
	protected EnemyBrain currentBrain;
	protected TimedDespawner currentDespawner;

	/// <summary>
	/// Accumulates enemy-scaled time from the moment a slot is claimed; Update releases the slot
	/// once it reaches 4 and the enemy is dead.
	/// </summary>
	private float impaledTime;
	/// <summary>
	/// Ensures the arrival sound and effects in Update fire at most once per impale; Impale resets
	/// it.
	/// </summary>
	private bool playedSound;

	/// <summary>
	/// Kept so that OnImpaleComplete's final snap lands at the same offset that the tween targeted.
	/// </summary>
	private Vector3 currentOffset = Vector3.zero;

	/// <summary>
	/// World-space box around the sprite, impale point and impale root. Awake fills it, so the
	/// containment tests are meaningful only after Awake.
	/// </summary>
	private Bounds bounds = new Bounds();
	public bool ContainsPoint(Vector3 pt) { return bounds.Contains(pt); }
	/// <summary>
	/// SqrDistance is zero for points inside the box, so this is true inside it or within radius of
	/// its surface; a radius of 0.5 compares against 0.25.
	/// </summary>
	public bool ContainsSphere(Vector3 pt, float radius) { return bounds.SqrDistance(pt) <= radius*radius; }
	/// <summary>
	/// Sphere-against-sphere overlap with the impale root; impaleRoot must be assigned for this
	/// call.
	/// </summary>
	public bool HitImpalePoint(Vector3 pt, float radius) { return Vector3.Distance(pt, impaleRoot.position) <= impaleRootRadius+radius; }
	public Vector3 ImpaleDirection
	{
		get { return (transform.rotation * impaleDir).normalized; }
	}

	public GameObject CurrentImpaled
	{
		get
		{
			return currentImpaled;
		}
	}

	/// <summary>
	/// Does nothing if the slot is already taken or the object has no EnemyBrain, so a second enemy
	/// cannot replace the current one.
	/// </summary>
	public void Impale(GameObject go, Vector3 offset)
	{
		if(currentImpaled != null)
			return;

		EnemyBrain brain = go.GetComponent<EnemyBrain>();
		if(brain == null)
			return;

		currentImpaled = go;
		currentBrain = brain;

		// The agent is disabled so it does not drive the transform while the tween moves the
		// enemy.
		UnityEngine.AI.NavMeshAgent agent = brain.GetComponent<UnityEngine.AI.NavMeshAgent>();
		if(agent != null)
		{
			agent.enabled = false;
		}
		brain.enabled = false;

		for(int i = 0;i < brain.damageZones.Length;i++)
		{
			brain.damageZones[i].enabled = false;
		}
		// Expects a Vitals component on the enemy.
		brain.GetComponent<Vitals>().Health = 0;

		// Achievements go to the last player to contact the enemy; the score in OnImpaleComplete
		// goes to the last player to hit it.
		HeroBrain source = brain.LastPlayerToContact == null ? null : brain.LastPlayerToContact.GetComponent<HeroBrain>();
		if(source != null)
		{
			AchievementManager achievementInstance = AchievementManager.GetInstance(source.userProfile);
			if(achievementInstance != null)
			{
				achievementInstance.IncrementCount("impaler_1");
				achievementInstance.IncrementCount("impaler_2");
				achievementInstance.IncrementCount("impaler_3");
			}
		}

		impaledTime = 0;
		playedSound = false;

		// An existing despawner keeps its own settings; a newly added one despawns after 2 seconds
		// and blinks the renderers it finds.
		TimedDespawner despawner = go.GetComponent<TimedDespawner>();
		if(despawner == null)
		{
			despawner = go.AddComponent<TimedDespawner>();
			despawner.autoFindBlinkRenderers = true;
			despawner.delay = 2;
		}
		currentDespawner = despawner;

		// Impale point in world space, nudged 0.05 toward negative z and shifted by offset. With
		// this object at the origin and unrotated, impaledPosition (0,1,0) and a zero offset, the
		// target is (0,1,-0.05).
		Vector3 pos = transform.position + transform.rotation*Quaternion.Euler(impaledRotation)*impaledPosition - Vector3.forward*0.05f + offset;
		currentOffset = offset;
		// The midpoint gives iTween a three-point path; speed 40 means the travel time grows with
		// distance instead of being fixed.
		Vector3 mid = (pos+go.transform.position)*0.5f;
		iTween.MoveTo(go, iTween.Hash("path", new Vector3[] { go.transform.position, mid, pos }, "speed", 40.0f, "oncompletetarget", gameObject, "oncomplete", "OnImpaleComplete", "easetype", iTween.EaseType.easeInOutQuad));
	}

	/// <summary>
	/// Claims the slot and shows the overlap without disabling the enemy, adding a despawner or
	/// tweening it. Update still runs its per-frame handling for this enemy until EndOverrideImpale
	/// or the timed release clears it.
	/// </summary>
	public void BeginOverrideImpale(GameObject go)
	{
		if(currentImpaled != null)
			return;

		EnemyBrain brain = go.GetComponent<EnemyBrain>();
		if(brain == null)
			return;

		currentImpaled = go;
		currentBrain = brain;

		impaledTime = 0;
		SetOverlapObjectVisible(true);
	}

	public void EndOverrideImpale()
	{
		if(currentImpaled == null)
			return;

		currentImpaled = null;
		currentBrain = null;
		currentDespawner = null;
		SetOverlapObjectVisible(false);
	}

	/// <summary>
	/// Hiding is applied whenever the state differs. Showing is also refused when the current
	/// enemy's CanShowImpaleOverlap returns false.
	/// </summary>
	public void SetOverlapObjectVisible(bool b)
	{
		if(overlapObject == null || overlapObject.activeSelf == b)
			return;

		if(b && currentBrain != null && !currentBrain.CanShowImpaleOverlap())
			return;

		overlapObject.SetActive(b);
	}

	void Awake()
	{
		// Needs a tk2dSprite on this object. The local sprite box becomes a world box, grows to
		// include the impale point and root, and gets a z extent of at least impaleRootRadius so a
		// flat sprite can still catch spheres off its plane.
		bounds = GetComponent<tk2dSprite>().GetBounds();
		TransformBounds(ref bounds);
		bounds.Encapsulate(transform.position + transform.rotation*Quaternion.Euler(impaledRotation)*impaledPosition);
		if(impaleRoot != null)
		{
			bounds.Encapsulate(impaleRoot.position);
		}
		if(bounds.extents.z < impaleRootRadius)
			bounds.extents = new Vector3(bounds.extents.x, bounds.extents.y, impaleRootRadius);
		// Makes this impaler known to AIBlackboard; OnDestroy removes it again.
		AIBlackboard.Instance.AddImpaler(gameObject);
	}

	void OnDestroy()
	{
		AIBlackboard.Instance.RemoveImpaler(gameObject);
	}

	void Update()
	{
		if(currentImpaled != null)
		{
		 	// Same impale point as the tween target, but without the z nudge.
		 	Vector3 pos = transform.position + transform.rotation*Quaternion.Euler(impaledRotation)*impaledPosition;
		 	// An empty impaledSoundNames skips this whole block, including the effects, overlap
		 	// and blood, not only the sounds.
		 	if(impaledSoundNames.Length > 0 && !playedSound && Vector3.Distance(currentImpaled.transform.position, pos) <= impaledSoundDistance)
		 	{
		 		playedSound = true;
		 		foreach(string soundName in impaledSoundNames)
			 		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(soundName, currentImpaled.transform);
			 	CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Attack1, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
			 	NamedActionData.CreateAllActionEffects(currentImpaled, "impaled", ActionEffectData.TriggerTime.Start, gameObject.transform);
			 	AudioEffect.PlaySound(currentImpaled, AudioEffect.AudioEffectType.Death);
			 	SetOverlapObjectVisible(true);
			 	if(bloodObject != null)
			 		bloodObject.Play();
		 	}
			// While the despawner blinks, the overlap toggles in step with it, so both flicker
			// together.
			if(currentDespawner != null && currentDespawner.Blinking)
			{
				if(currentDespawner.Blinked)
				{
					SetOverlapObjectVisible(false);
				}
				else if(!currentDespawner.Blinked)
				{
					SetOverlapObjectVisible(true);
				}
			}

		 	// Uses the enemy time scale, so slowed enemy time delays the release.
		 	impaledTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		 	// Release needs both conditions. currentDespawner is cleared later by the last branch.
		 	if(impaledTime >= 4 && currentBrain.Vitals.IsDead)
		 	{
		 		currentImpaled = null;
		 		currentBrain = null;
		 	}
		}
		else if(currentImpaled == null && overlapObject != null && overlapObject.activeSelf)
		{
			SetOverlapObjectVisible(false);
			if(bloodObject != null)
				bloodObject.StopAndResetFrame();
		}
		else if(currentImpaled == null)
		{
			currentBrain = null;
			currentDespawner = null;
		}
	}

	/// <summary>
	/// Called by the iTween completion set up in Impale; the null check covers a slot that was
	/// released before the tween finished.
	/// </summary>
	void OnImpaleComplete()
	{
		if(currentImpaled != null)
		{
			// DontRequireReceiver lets enemies without an OnImpaleDismember handler pass silently.
			currentImpaled.SendMessage("OnImpaleDismember", SendMessageOptions.DontRequireReceiver);
			if(currentBrain.LastPlayerToHit != null)
			{
				HeroBrain brain = currentBrain.LastPlayerToHit.GetComponent<HeroBrain>();
				if(brain != null)
				{
					brain.NotifyEnemyKilled(currentImpaled, currentBrain.enemyType, scorePerKill);
				}
			}

			// Without an impale animation the enemy's animation is stopped. In both cases the
			// animator is disabled afterward so the pose stays frozen.
			if(string.IsNullOrEmpty(currentBrain.impaleAnimName))
			{
				Debug.LogWarning("Enemy \""+currentBrain.gameObject.name+"\" has no impaled animation set");
				currentBrain.enemyAnimation.Stop();
			}
			else
			{
				currentBrain.enemyAnimation.PlayOnce(currentBrain.impaleAnimName);
				currentBrain.enemyAnimation.TimeScale = 1.0f;
			}
			currentBrain.enemyAnimation.enabled = false;
			// Final placement uses a 0.1 z nudge, further toward negative z than the tween target.
			currentImpaled.transform.position = transform.position + transform.rotation*Quaternion.Euler(impaledRotation)*impaledPosition - Vector3.forward*0.1f + currentOffset;
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right*0.5f, 12.0f, 0.3f, 0.15f, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Shake(currentImpaled, Vector3.right*0.3f, 12.0f, 0.3f, 0.0f, ShakeEffect.ShakeTarget.Position);
		}
	}

	/// <summary>
	/// Turns a box into the world-aligned box that encloses it after this transform's rotation and
	/// scale. Each local half-axis is transformed and the absolute components are summed. For
	/// example, extents (1,0.5,0) under a 90° z rotation give axes (0,1,0) and (-0.5,0,0), so the
	/// world extents are (0.5,1,0).
	/// </summary>
	private void TransformBounds(ref Bounds localBounds)
	{
		Vector3 center = transform.TransformPoint(localBounds.center);

	    Vector3 extents = localBounds.extents;
	    Vector3 axisX = transform.TransformVector(extents.x, 0, 0);
	    Vector3 axisY = transform.TransformVector(0, extents.y, 0);
	    Vector3 axisZ = transform.TransformVector(0, 0, extents.z);
 
	    // sum their absolute value to get the world extents
	    extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
	    extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
	    extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);
		localBounds.center = center;
		localBounds.extents = extents;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		if(impaleRoot != null)
			Gizmos.DrawWireSphere(impaleRoot.position, impaleRootRadius);
		// Rebuilds the bounds the same way Awake does, so the editor shows them for the current
		// inspector values; this overwrites the bounds field.
		bounds = GetComponent<tk2dSprite>().GetBounds();
		TransformBounds(ref bounds);
		bounds.Encapsulate(transform.position + transform.rotation*Quaternion.Euler(impaledRotation)*impaledPosition);
		if(impaleRoot != null)
		{
			bounds.Encapsulate(impaleRoot.position);
		}
		if(bounds.extents.z < impaleRootRadius)
			bounds.extents = new Vector3(bounds.extents.x, bounds.extents.y, impaleRootRadius);

		Gizmos.DrawWireCube(bounds.center, bounds.size);
		Quaternion rot = Quaternion.Euler(impaledRotation);
		Gizmos.DrawCube(transform.position + transform.rotation*rot*impaledPosition, Vector3.one*0.25f);
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position + transform.rotation*rot*impaledPosition, transform.position + transform.rotation*rot*impaledPosition + transform.rotation*rot*Vector3.right);
		Gizmos.color = Color.green;
		Gizmos.DrawLine(transform.position + transform.rotation*rot*impaledPosition, transform.position + transform.rotation*rot*impaledPosition + transform.rotation*rot*Vector3.up);
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position + transform.rotation*rot*impaledPosition, impaledSoundDistance);
	}
}
