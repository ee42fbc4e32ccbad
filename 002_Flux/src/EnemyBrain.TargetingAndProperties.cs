/*
 * Chooses what an enemy targets and exposes much of the enemy's state to other code. SelectTarget
 * walks the shared AIBlackboard lists of players, allies and enemies and writes its choice to
 * target. The distance-based modes keep the nearest active, living candidate, and the ally modes
 * fall back to the closest player when they find none. The Cached* accessors memoize components of
 * that target against lastTargetTransform. Dismemberment takes two calls: SelectDismemberSlot
 * makes a weighted random pick, and Dismember records the slot in goreSlots and goreCategories so
 * later picks skip it, then spawns and launches gore and hides skeleton parts.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public partial class EnemyBrain : MonoBehaviour
{
    /// <summary>
    /// Re-runs selection with this enemy's own targetingType; target can become null when no
    /// candidate qualifies.
    /// </summary>
    public void ForceUpdateTarget()
    {
        this.SelectTarget(this.targetingType);
    }

    /// <summary>
    /// Overwrites target for the requested mode, which may differ from targetingType; the ally
    /// modes recurse with ClosestPlayer as a fallback. Each distance-based mode keeps a running
    /// minimum. The first qualifying candidate is taken because target is still null, and a later
    /// one replaces it only when strictly closer, so a tie keeps the earlier list entry. Distances
    /// are full 3D Vector3.Distance values, so height counts too.
    /// </summary>
    protected virtual void SelectTarget(EnemyBrain.TargetingType forcedTargetingType)
    {
        if (forcedTargetingType == EnemyBrain.TargetingType.ClosestPlayer)
        {
            // With an empty player list target keeps whatever it held before the call, and only
            // the last-hitter check below can change it.
            if (AIBlackboard.Instance.Players.Count > 0)
            {
                float closestDistance = float.MaxValue;
                this.target = null;
                // Liveness is read through LevelController's player slots, but the distance and
                // the chosen transform come from AIBlackboard.Players at the same index i.
                for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
                {
                    // A null player slot yields null vitals and is skipped. The vitals check comes
                    // first, so the slot's gameObject is read only for a non-null slot.
                    Vitals playerVitals = (!(LevelController.Instance.players[i] == null)) ? LevelController.Instance.players[i].Vitals : null;
                    if (!(playerVitals == null) && LevelController.Instance.players[i].gameObject.activeSelf && !playerVitals.IsDead)
                    {
                        float distance = Vector3.Distance(AIBlackboard.Instance.Players[i].transform.position, this.myTransform.position);
                        // Example: players at distances 5 then 3. The first sets target with
                        // closestDistance 5, and the second replaces it because 3 < 5.
                        if (this.target == null || distance < closestDistance)
                        {
                            this.target = AIBlackboard.Instance.Players[i].transform;
                            closestDistance = distance;
                        }
                    }
                }
            }
            // The last player to hit this enemy overrides the nearest player when strictly closer,
            // or when no player qualified; only positions are compared here. Example: nearest
            // player at 4 and hitter at 6 leaves target unchanged; hitter at 2 makes the hitter
            // the target.
            if (this.lastPlayerToHit != null)
            {
                if (this.target == null || Vector3.Distance(this.myTransform.position, this.lastPlayerToHit.transform.position) < Vector3.Distance(this.myTransform.position, this.target.position))
                {
                    this.target = this.lastPlayerToHit.transform;
                }
            }
        }
        else if (forcedTargetingType == EnemyBrain.TargetingType.LastDamagingPlayer)
        {
            // Distance plays no part here; with no recorded hitter target becomes null.
            this.target = ((!(this.lastPlayerToHit == null)) ? this.lastPlayerToHit.transform : null);
        }
        else if (forcedTargetingType == EnemyBrain.TargetingType.PreferAllyOnScreen)
        {
            // The returned Vector2 is used as an inclusive world-x range, .x the minimum and .y
            // the maximum, tested below against each ally's x position.
            Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
            // With no allies target is not cleared, so a previous target survives and the null
            // check below does not fall back to players.
            if (AIBlackboard.Instance.Allies.Count > 0)
            {
                float closestDistance = float.MaxValue;
                this.target = null;
                for (int j = 0; j < AIBlackboard.Instance.Allies.Count; j++)
                {
                    // Allies are plain GameObjects, so Vitals is fetched with GetComponent for
                    // each candidate on every call.
                    Vitals allyVitals = AIBlackboard.Instance.Allies[j].GetComponent<Vitals>();
                    if (AIBlackboard.Instance.Allies[j].activeSelf && !(allyVitals == null) && !allyVitals.IsDead)
                    {
                        // Only x is tested against the range; an ally's y and z do not affect
                        // whether it counts as on screen.
                        if (AIBlackboard.Instance.Allies[j].transform.position.x >= cameraBounds.x)
                        {
                            if (AIBlackboard.Instance.Allies[j].transform.position.x <= cameraBounds.y)
                            {
                                float distance = Vector3.Distance(AIBlackboard.Instance.Allies[j].transform.position, this.myTransform.position);
                                if (this.target == null || distance < closestDistance)
                                {
                                    this.target = AIBlackboard.Instance.Allies[j].transform;
                                    closestDistance = distance;
                                }
                            }
                        }
                    }
                }
            }
            // No qualifying on-screen ally: recurse into ClosestPlayer, which overwrites target
            // again.
            if (this.target == null)
            {
                this.SelectTarget(EnemyBrain.TargetingType.ClosestPlayer);
            }
        }
        else if (forcedTargetingType == EnemyBrain.TargetingType.PreferAllyAnywhere)
        {
            // Same search as the on-screen ally mode without the x-range filter, including keeping
            // an old target when the ally list is empty.
            if (AIBlackboard.Instance.Allies.Count > 0)
            {
                float closestDistance = float.MaxValue;
                this.target = null;
                for (int k = 0; k < AIBlackboard.Instance.Allies.Count; k++)
                {
                    Vitals allyVitals = AIBlackboard.Instance.Allies[k].GetComponent<Vitals>();
                    if (AIBlackboard.Instance.Allies[k].activeSelf && !(allyVitals == null) && !allyVitals.IsDead)
                    {
                        float distance = Vector3.Distance(AIBlackboard.Instance.Allies[k].transform.position, this.myTransform.position);
                        if (this.target == null || distance < closestDistance)
                        {
                            this.target = AIBlackboard.Instance.Allies[k].transform;
                            closestDistance = distance;
                        }
                    }
                }
            }
            if (this.target == null)
            {
                this.SelectTarget(EnemyBrain.TargetingType.ClosestPlayer);
            }
        }
        else if (forcedTargetingType == EnemyBrain.TargetingType.ClosestEnemy)
        {
            // Cleared before the count check, unlike the ally modes, so an empty enemy list leaves
            // target null.
            this.target = null;
            if (AIBlackboard.Instance.Enemies.Count > 0)
            {
                float closestDistance = float.MaxValue;
                for (int l = 0; l < AIBlackboard.Instance.Enemies.Count; l++)
                {
                    Vitals enemyVitals = AIBlackboard.Instance.Enemies[l].Vitals;
                    // Excludes this enemy itself and any entry tagged Ally, so ally-side units in
                    // the Enemies list are not chosen here.
                    if (AIBlackboard.Instance.Enemies[l] != this && !AIBlackboard.Instance.Enemies[l].CompareTag("Ally") && AIBlackboard.Instance.Enemies[l].gameObject.activeSelf && !(enemyVitals == null) && !enemyVitals.IsDead)
                    {
                        float distance = Vector3.Distance(AIBlackboard.Instance.Enemies[l].transform.position, this.myTransform.position);
                        if (this.target == null || distance < closestDistance)
                        {
                            this.target = AIBlackboard.Instance.Enemies[l].transform;
                            closestDistance = distance;
                        }
                    }
                }
            }
        }
        else if (forcedTargetingType == EnemyBrain.TargetingType.ClosestEnemyOnScreen)
        {
            Vector2 cameraBounds2 = CameraSystem.Instance.GetCameraBounds(1f);
            this.target = null;
            if (AIBlackboard.Instance.Enemies.Count > 0)
            {
                float closestDistance = float.MaxValue;
                for (int m = 0; m < AIBlackboard.Instance.Enemies.Count; m++)
                {
                    EnemyBrain enemyBrain = AIBlackboard.Instance.Enemies[m];
                    Vitals enemyVitals = enemyBrain.Vitals;
                    // Filters on self, the Ally tag and active state first, then applies the
                    // inclusive x-range test, and checks death last.
                    if (enemyBrain != this && !enemyBrain.CompareTag("Ally") && enemyBrain.gameObject.activeSelf)
                    {
                        if (enemyBrain.transform.position.x >= cameraBounds2.x)
                        {
                            if (enemyBrain.transform.position.x <= cameraBounds2.y)
                            {
                                if (!enemyVitals.IsDead)
                                {
                                    float distance = Vector3.Distance(enemyBrain.transform.position, this.myTransform.position);
                                    if (this.target == null || distance < closestDistance)
                                    {
                                        this.target = enemyBrain.transform;
                                        closestDistance = distance;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fallback planner. While the queue is empty, idleTime grows by the delta for this enemy's
    /// time-scale type. Once it passes 1.5 with a target set, a HuntPlayerAction is queued. Any
    /// call that finds a non-empty queue resets idleTime to 0, so the 1.5 must build up over
    /// consecutive empty-queue calls.
    /// </summary>
    protected virtual void SelectActions()
    {
        if (this.currentActions.Count == 0)
        {
            this.idleTime += TimeUtils.GetDeltaTime(this.currentTimeScaleType);
            if (this.target != null && this.idleTime > 1.5f)
            {
                this.currentActions.Add(new HuntPlayerAction(this, this.target));
            }
        }
        else
        {
            this.idleTime = 0f;
        }
    }

    /// <summary>
    /// True only when every queued action accepts interruption by this type and name; one refusal
    /// returns false, and an empty queue returns true.
    /// </summary>
    protected bool CanInterruptActions(QueuedActionType actionType, string actionName)
    {
        foreach (QueuedAction queuedAction in this.currentActions)
        {
            if (!queuedAction.CanInterrupt(actionType, actionName))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Linear scan comparing GetName() with ordinal string equality; false on an empty queue.
    /// </summary>
    protected bool HasAction(string actionName)
    {
        for (int i = 0; i < this.currentActions.Count; i++)
        {
            if (this.currentActions[i].GetName() == actionName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same scan keyed on the action type instead of the name.
    /// </summary>
    protected bool HasAction(QueuedActionType actionType)
    {
        for (int i = 0; i < this.currentActions.Count; i++)
        {
            if (this.currentActions[i].GetActionType() == actionType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True as soon as any queued action reports OverrideChargingObject(); false on an empty queue.
    /// </summary>
    protected bool HasActionOverrideChargingObject()
    {
        for (int i = 0; i < this.currentActions.Count; i++)
        {
            if (this.currentActions[i].OverrideChargingObject())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every queued action gets Interrupt() before the list is emptied. Clear comes after the loop
    /// because a List modified during foreach enumeration throws.
    /// </summary>
    protected void InterruptAll()
    {
        foreach (QueuedAction queuedAction in this.currentActions)
        {
            queuedAction.Interrupt();
        }
        this.currentActions.Clear();
    }

    /// <summary>
    /// Only a Floored enemy can enter Executing; from any other status the call does nothing.
    /// CancelExecution reverses exactly this step.
    /// </summary>
    public virtual void StartExecution()
    {
        if (this.currentStatus == EnemyBrain.ActionStatus.Floored)
        {
            this.currentStatus = EnemyBrain.ActionStatus.Executing;
        }
    }

    /// <summary>
    /// Returns Executing to Floored; every other status is left as it is.
    /// </summary>
    public virtual void CancelExecution()
    {
        if (this.currentStatus == EnemyBrain.ActionStatus.Executing)
        {
            this.currentStatus = EnemyBrain.ActionStatus.Floored;
        }
    }

    /// <summary>
    /// A call while already inspired replaces the remaining time rather than adding to it, and
    /// skips OnInspiredStart so no second prompt is created. Example: with 2 left, Inspire(5)
    /// leaves 5, not 7; with 3 left, Inspire(1) shortens it to 1.
    /// </summary>
    public virtual void Inspire(float duration)
    {
        bool wasInspired = this.inspiredTime > 0f;
        this.inspiredTime = duration;
        if (!wasInspired)
        {
            this.OnInspiredStart(duration);
        }
    }

    /// <summary>
    /// Weighted random choice. The first loop sums priority over eligible slots, and the second
    /// walks the same slots in the same order until the running sum passes the roll. A slot is
    /// eligible when its slotType shares a bit with mask and its tags match: an empty tag accepts
    /// untagged slots, otherwise HasTag decides. Its category must be unused unless
    /// ignoreCategories is set, and its slotType must not be severed yet. Example: priorities 1 and
    /// 3 give a total of 4; a roll of 0.5 picks the first, 2.0 the second.
    /// </summary>
    public virtual DismemberSlot SelectDismemberSlot(int mask, string tag = "", bool ignoreCategories = false)
    {
        // Once a Full category has been applied, no further slot can be chosen.
        if (this.goreCategories.Contains(GoreSlotCategory.Full))
        {
            return null;
        }
        float totalPriority = 0f;
        for (int i = 0; i < this.dismemberSlots.Length; i++)
        {
            // Both loops must apply identical filters in the same order; if they diverge, the sums
            // no longer line up with the roll and the weights shift.
            if ((mask & (int)this.dismemberSlots[i].slotType) != 0)
            {
                if ((string.IsNullOrEmpty(tag) && this.dismemberSlots[i].tags.Length == 0) || this.dismemberSlots[i].HasTag(tag))
                {
                    if (ignoreCategories || !this.goreCategories.Contains(this.dismemberSlots[i].SlotCategory))
                    {
                        if (!this.goreSlots.Contains(this.dismemberSlots[i].slotType))
                        {
                            totalPriority += this.dismemberSlots[i].priority;
                        }
                    }
                }
            }
        }
        // With nothing eligible, or only zero-priority slots, the total is 0, the roll is 0, and
        // the strict test below matches nothing, so the result is null.
        float roll = UnityEngine.Random.Range(0f, totalPriority);
        float accumulatedPriority = 0f;
        DismemberSlot result = null;
        for (int j = 0; j < this.dismemberSlots.Length; j++)
        {
            if ((mask & (int)this.dismemberSlots[j].slotType) != 0)
            {
                if ((string.IsNullOrEmpty(tag) && this.dismemberSlots[j].tags.Length == 0) || this.dismemberSlots[j].HasTag(tag))
                {
                    if (ignoreCategories || !this.goreCategories.Contains(this.dismemberSlots[j].SlotCategory))
                    {
                        if (!this.goreSlots.Contains(this.dismemberSlots[j].slotType))
                        {
                            accumulatedPriority += this.dismemberSlots[j].priority;
                            if (roll < accumulatedPriority)
                            {
                                result = this.dismemberSlots[j];
                                break;
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Overload that passes a null list, so spawned pieces are not collected.
    /// </summary>
    public void Dismember(DismemberSlot slot, Vector3 force, bool canSpawnObjects = true)
    {
        List<GameObject> spawned = null;
        this.Dismember(slot, force, ref spawned, canSpawnObjects);
    }

    /// <summary>
    /// Applies a chosen slot, which must be non-null. It records the slot so SelectDismemberSlot
    /// skips its slotType and category, and can wipe drops. It toggles the listed objects, fires
    /// effects and spawns each gore piece, then changes skeleton slot alphas and collapses bones.
    /// spawnedDismembers receives each spawned object only when the caller passes a non-null list.
    /// </summary>
    public void Dismember(DismemberSlot slot, Vector3 force, ref List<GameObject> spawnedDismembers, bool canSpawnObjects = true)
    {
        // currentDismemberSlot keeps the most recently applied slot.
        this.currentDismemberSlot = slot;
        this.goreCategories.Add(slot.SlotCategory);
        this.goreSlots.Add(slot.slotType);
        // An empty drops array together with a zero dropChance leaves nothing to roll later.
        if (slot.disableDrops)
        {
            this.dropChance = 0f;
            this.drops = new SpawnChance[0];
        }
        for (int i = 0; i < slot.activateObjects.Length; i++)
        {
            slot.activateObjects[i].SetActive(true);
        }
        for (int j = 0; j < slot.deactivateObjects.Length; j++)
        {
            slot.deactivateObjects[j].SetActive(false);
        }
        // LastActionType acts as the no-effect value for the custom action. Effects are rooted at
        // effectActionRoot, or at this enemy's transform when that is unset.
        if (slot.effectCustomAction != CustomActionData.ActionDataType.LastActionType)
        {
            CustomActionData.CreateAllActionEffects(base.gameObject, slot.effectCustomAction, ActionEffectData.TriggerTime.Start, (!(slot.effectActionRoot == null)) ? slot.effectActionRoot : this.myTransform, default(Vector3), default(Vector3), true);
        }
        // A named effect runs as well as the custom one when both are set.
        if (!string.IsNullOrEmpty(slot.effectNamedAction))
        {
            NamedActionData.CreateAllActionEffects(base.gameObject, slot.effectNamedAction, ActionEffectData.TriggerTime.Start, (!(slot.effectActionRoot == null)) ? slot.effectActionRoot : this.myTransform, false, default(Vector3), default(Vector3), true);
        }
        for (int k = 0; k < slot.dismembers.Length; k++)
        {
            // A missing prefab logs an error and skips only that piece; the remaining pieces are
            // still processed.
            if (slot.dismembers[k].prefab == null)
            {
                Debug.LogError("Null gore prefab for " + base.name);
            }
            else
            {
                // The bone is looked up only when boneName is set. A name missing from the
                // skeleton gives null, which skips the bone-based placement, rotation and
                // attachment below.
                Bone bone = (string.IsNullOrEmpty(slot.dismembers[k].boneName) ? null : this.enemyAnimation.spineAnimation.skeleton.FindBone(slot.dismembers[k].boneName));
                Vector3 spawnPosition = this.animatedObject.position;
                if (bone != null && slot.dismembers[k].spawnFromBone)
                {
                    // Converts the bone's skeleton position through animatedObject's rotation:
                    // worldX is applied along negative right and WorldY along up. Example:
                    // identity rotation at the origin with the bone at (2, 1) gives (-2, 1, 0).
                    spawnPosition = this.animatedObject.position - this.animatedObject.rotation * Vector3.right * bone.worldX + this.animatedObject.rotation * Vector3.up * bone.WorldY;
                }
                // localOffset turns with the object; worldOffset is added unrotated.
                spawnPosition += this.animatedObject.rotation * slot.dismembers[k].localOffset;
                spawnPosition += slot.dismembers[k].worldOffset;
                // Chunks are spawned for each piece even when canSpawnObjects is false. The third
                // argument is drawn from 8 to 11, because the int overload of Random.Range
                // excludes its upper end.
                if (slot.spawnChunks)
                {
                    this.SpawnGoreChunks(6f, 10f, UnityEngine.Random.Range(8, 12), spawnPosition);
                }
                if (canSpawnObjects)
                {
                    // localRotation and the bone's WorldRotation are degrees about z, stacked onto
                    // the object's rotation.
                    Quaternion spawnRotation = this.animatedObject.rotation * Quaternion.Euler(0f, 0f, slot.dismembers[k].localRotation);
                    if (bone != null && slot.dismembers[k].spawnFromBone)
                    {
                        spawnRotation *= Quaternion.Euler(0f, 0f, bone.WorldRotation);
                    }
                    bool onNavMesh = true;
                    Vector3 navHit = Vector3.zero;
                    // Two-step placement. The first cast runs from 0.25 above to 10 below with
                    // 0.1; on a miss, a second cast from 1.1 above with 1 is tried. A hit there
                    // moves only x and z and marks the piece off the nav mesh, so it gets no
                    // launch below. A second miss continues to the next piece, so this one is
                    // neither spawned nor added to the list.
                    if (!NavUtils.Cast(spawnPosition + Vector3.up * 0.25f, spawnPosition - Vector3.up * 10f, int.MaxValue, 0.1f, out navHit))
                    {
                        onNavMesh = false;
                        if (NavUtils.Cast(spawnPosition + Vector3.up * 1.1f, spawnPosition - Vector3.up * 10f, int.MaxValue, 1f, out navHit))
                        {
                            Debug.Log("!!! Moving gore spawn point to nav mesh !!!");
                            spawnPosition.x = navHit.x;
                            spawnPosition.z = navHit.z;
                        }
                        else
                        {
                            Debug.Log("!!! No nav mesh found near gore spawn point !!!");
                            continue;
                        }
                    }
                    GameObject dismemberObject;
                    // Prefers a preloaded CachedObject: it is detached from the entry, has
                    // hideFlags cleared, and is placed and activated. Otherwise a new instance of
                    // prefab is created at the same pose.
                    if (slot.dismembers[k].CachedObject != null)
                    {
                        dismemberObject = slot.dismembers[k].CachedObject;
                        slot.dismembers[k].DetachPreloadedPrefab();
                        dismemberObject.hideFlags = HideFlags.None;
                        dismemberObject.transform.position = spawnPosition;
                        dismemberObject.transform.rotation = spawnRotation;
                        dismemberObject.SetActive(true);
                    }
                    else
                    {
                        dismemberObject = UnityEngine.Object.Instantiate<GameObject>(slot.dismembers[k].prefab, spawnPosition, spawnRotation);
                    }
                    if (spawnedDismembers != null)
                    {
                        spawnedDismembers.Add(dismemberObject);
                    }
                    // A bone-attached piece follows the bone's position and rotation through a
                    // Spine BoneFollower bound to this enemy's SkeletonRenderer, and the launch
                    // below skips it.
                    if (bone != null && slot.dismembers[k].attachToBone)
                    {
                        BoneFollower boneFollower = dismemberObject.AddComponent<BoneFollower>();
                        boneFollower.bone = bone;
                        boneFollower.boneName = slot.dismembers[k].boneName;
                        boneFollower.followBoneRotation = true;
                        boneFollower.followZPosition = false;
                        boneFollower.skeletonRenderer = this.enemyAnimation.spineAnimation.GetComponent<SkeletonRenderer>();
                    }
                    // Every tkColorFlash under the piece is triggered with its own flashSpeed.
                    tkColorFlash[] colorFlashes = dismemberObject.GetComponentsInChildren<tkColorFlash>();
                    for (int l = 0; l < colorFlashes.Length; l++)
                    {
                        colorFlashes[l].FlashColor(colorFlashes[l].flashSpeed);
                    }
                    // Only pieces that the first cast placed on the nav mesh, and that are not
                    // bone-attached, get motion.
                    if (onNavMesh && !slot.dismembers[k].attachToBone)
                    {
                        // A DismemberPackage just receives force and no rigidbody is touched here.
                        // Otherwise any Projectile and Weapon components are dropped and a
                        // rigidbody is launched.
                        DismemberPackage package = dismemberObject.GetComponent<DismemberPackage>();
                        if (package != null)
                        {
                            package.force = force;
                        }
                        else
                        {
                            // When both components have a rigidbody, body ends up as the Weapon's
                            // because Weapon is checked second. With neither, the object's own
                            // Rigidbody is used.
                            Rigidbody body = null;
                            Projectile projectile = dismemberObject.GetComponent<Projectile>();
                            if (projectile != null)
                            {
                                projectile.dropOnStart = false;
                                if (projectile.collider != null)
                                {
                                    projectile.collider.enabled = true;
                                }
                                if (projectile.rigidbody != null)
                                {
                                    // The rigidbody is made non-kinematic first, because a
                                    // kinematic body does not move by the velocity set below.
                                    projectile.rigidbody.isKinematic = false;
                                    body = projectile.rigidbody;
                                    projectile.Drop(dismemberObject.transform.position, 3f, Quaternion.identity, false, true);
                                }
                                else
                                {
                                    projectile.Drop(dismemberObject.transform.position, 3f, Quaternion.identity, false, false);
                                }
                            }
                            Weapon weapon = dismemberObject.GetComponent<Weapon>();
                            if (weapon != null)
                            {
                                weapon.dropOnStart = false;
                                if (weapon.collider != null)
                                {
                                    weapon.collider.enabled = true;
                                }
                                if (weapon.rigidbody != null)
                                {
                                    weapon.rigidbody.isKinematic = false;
                                    body = weapon.rigidbody;
                                    weapon.Drop(dismemberObject.transform.position, 3f, Quaternion.identity, false, true);
                                }
                                else
                                {
                                    weapon.Drop(dismemberObject.transform.position, 3f, Quaternion.identity, false, false);
                                }
                            }
                            if (body == null)
                            {
                                body = dismemberObject.GetComponent<Rigidbody>();
                            }
                            if (body != null)
                            {
                                // A forceFactor of 0 or less leaves force unscaled for this piece.
                                if (slot.dismembers[k].forceFactor > 0f)
                                {
                                    force *= slot.dismembers[k].forceFactor;
                                }
                                body.velocity = force;
                                // Spin opposes the horizontal push: force toward negative x gives
                                // a positive z spin of 25 to 55, any other force a negative one.
                                if (force.x < 0f)
                                {
                                    body.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
                                }
                                else
                                {
                                    body.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
                                }
                            }
                        }
                    }
                }
            }
        }
        // Slots are hidden or shown through their alpha, and names missing from the skeleton are
        // ignored. Enabled slots are applied after disabled ones, so a name in both lists ends up
        // visible.
        for (int m = 0; m < slot.disabledSlots.Length; m++)
        {
            Slot disabledSlot = this.enemyAnimation.spineAnimation.skeleton.FindSlot(slot.disabledSlots[m]);
            if (disabledSlot != null)
            {
                disabledSlot.A = 0f;
            }
        }
        for (int n = 0; n < slot.enabledSlots.Length; n++)
        {
            Slot enabledSlot = this.enemyAnimation.spineAnimation.skeleton.FindSlot(slot.enabledSlots[n]);
            if (enabledSlot != null)
            {
                enabledSlot.A = 1f;
            }
        }
        // Zero scale on both axes collapses the bone and whatever it scales; unknown names are
        // ignored.
        for (int boneIndex = 0; boneIndex < slot.hiddenBones.Length; boneIndex++)
        {
            Bone hiddenBone = this.enemyAnimation.spineAnimation.skeleton.FindBone(slot.hiddenBones[boneIndex]);
            if (hiddenBone != null)
            {
                hiddenBone.ScaleX = 0f;
                hiddenBone.ScaleY = 0f;
            }
        }
    }

    /// <summary>
    /// Assigning target directly bypasses SelectTarget's filters. The Cached* accessors pick up the
    /// change on their next read because they compare against lastTargetTransform.
    /// </summary>
    public Transform Target
    {
        get
        {
            return this.target;
        }
        set
        {
            this.target = value;
        }
    }

    /// <summary>
    /// Memoized lookup keyed on the target transform. On a change it fetches HeroBrain, fetches
    /// EnemyBrain only when there is none, then stores the transform. A hit returns the stored
    /// value even when it is null, so a non-hero target costs GetComponent only when the target
    /// changes.
    /// </summary>
    public HeroBrain CachedTargetHeroBrain
    {
        get
        {
            if (this.target == null)
            {
                return null;
            }
            if (this.target == this.lastTargetTransform)
            {
                return this.lastTargetHeroBrain;
            }
            this.lastTargetHeroBrain = this.target.GetComponent<HeroBrain>();
            if (this.lastTargetHeroBrain == null)
            {
                this.lastTargetEnemyBrain = this.target.GetComponent<EnemyBrain>();
            }
            this.lastTargetTransform = this.target;
            return this.lastTargetHeroBrain;
        }
    }

    /// <summary>
    /// Counterpart of the hero accessor. When an EnemyBrain is found it also sets
    /// lastTargetHeroBrain to null, so after it runs at most one of the two is set.
    /// </summary>
    public EnemyBrain CachedTargetEnemyBrain
    {
        get
        {
            if (this.target == null)
            {
                return null;
            }
            if (this.target == this.lastTargetTransform)
            {
                return this.lastTargetEnemyBrain;
            }
            this.lastTargetEnemyBrain = this.target.GetComponent<EnemyBrain>();
            this.lastTargetHeroBrain = (this.lastTargetEnemyBrain == null) ? this.target.GetComponent<HeroBrain>() : null;
            this.lastTargetTransform = this.target;
            return this.lastTargetEnemyBrain;
        }
    }

    /// <summary>
    /// Reads only the cached fields and refreshes nothing. It reflects the target as of the last
    /// CachedTargetHeroBrain or CachedTargetEnemyBrain read. Hero Vitals take precedence, and a
    /// plain transform falls back to GetComponent&lt;Vitals&gt;() on every call.
    /// </summary>
    public Vitals CachedTargetVitals
    {
        get
        {
            if (this.lastTargetHeroBrain != null)
            {
                return this.lastTargetHeroBrain.Vitals;
            }
            if (this.lastTargetEnemyBrain != null)
            {
                return this.lastTargetEnemyBrain.Vitals;
            }
            if (this.lastTargetTransform != null)
            {
                return this.lastTargetTransform.GetComponent<Vitals>();
            }
            return null;
        }
    }

    public Transform CachedTransform
    {
        get
        {
            return this.myTransform;
        }
    }

    public Vector3 GrappleStartPosition
    {
        get
        {
            return this.grappleStartPos;
        }
    }

    public GameObject LastPlayerToHit
    {
        get
        {
            return this.lastPlayerToHit;
        }
    }

    public GameObject LastPlayerToContact
    {
        get
        {
            return this.lastPlayerToContact;
        }
    }

    public int LevelLayer
    {
        get
        {
            return this.levelLayer;
        }
    }

    /// <summary>
    /// On the Low difficulty option the cooldown is 1.5 times longer, so 2 becomes 3; any other
    /// setting returns the stored value.
    /// </summary>
    public float AttackCooldown
    {
        get
        {
            return (GlobalVariables.Difficulty != GameOption.Low) ? this.attackCooldown : (this.attackCooldown * 1.5f);
        }
    }

    public float Speed
    {
        get
        {
            return this.moveSpeed;
        }
        set
        {
            this.moveSpeed = value;
        }
    }

    public float StandupKnockdownImmuneTime
    {
        get
        {
            return this.standupKnockdownImmuneTime;
        }
    }

    /// <summary>
    /// While inspiredTime is positive the bonus is multiplied by 1.5, so 0.2 becomes 0.3.
    /// </summary>
    public virtual float AttackSpeedBonus
    {
        get
        {
            return this.attackSpeedBonus * ((this.inspiredTime <= 0f) ? 1f : 1.5f);
        }
    }

    /// <summary>
    /// The base enemy never reports throwing; overrides can change that.
    /// </summary>
    public virtual bool IsThrowing
    {
        get
        {
            return false;
        }
    }

    public bool IsGrappling
    {
        get
        {
            return this.currentStatus == EnemyBrain.ActionStatus.Grappling;
        }
    }

    /// <summary>
    /// Kneeling counts here as well as for IsGettingUp, so IsGettingUp being true implies
    /// IsKnockedDown.
    /// </summary>
    public bool IsKnockedDown
    {
        get
        {
            return this.currentStatus == EnemyBrain.ActionStatus.Floored || this.currentStatus == EnemyBrain.ActionStatus.Kneeling;
        }
    }

    public bool IsGettingUp
    {
        get
        {
            return this.currentStatus == EnemyBrain.ActionStatus.Kneeling;
        }
    }

    public virtual bool IsAttacking
    {
        get
        {
            // Needs both an assigned attack and its animation playing, so once the clip stops this
            // reads false even while currentAttackData is still set.
            return this.currentAttackData != null && this.enemyAnimation.IsPlaying(this.currentAttackData.animName);
        }
    }

    public bool IsAirborn
    {
        get
        {
            // Both tween statuses count as airborne.
            return this.currentStatus == EnemyBrain.ActionStatus.Tweening || this.currentStatus == EnemyBrain.ActionStatus.Tweening2;
        }
    }

    public bool IsCharging
    {
        get
        {
            // The CurrentAttackData setter puts chargeTime at -1, so a freshly assigned charged
            // attack does not count as charging until chargeTime reaches 0. It stops counting once
            // chargeTime reaches chargeDuration.
            return this.currentAttackData != null && this.currentAttackData.charged && this.currentAttackData.chargeTime >= 0f && this.currentAttackData.chargeTime < this.currentAttackData.chargeDuration;
        }
    }

    public bool IsFatigued
    {
        get
        {
            // Only a Floored enemy with fatigueTime left is fatigued; a Kneeling one never is.
            return this.currentStatus == EnemyBrain.ActionStatus.Floored && this.fatigueTime > 0f;
        }
    }

    public bool IsMoving
    {
        get
        {
            // All three gates must pass; any positive moveLockTime blocks movement.
            return this.moveEnabled && this.canMove && this.moveLockTime <= 0f;
        }
    }

    public bool IsFalling
    {
        get
        {
            return this.currentStatus == EnemyBrain.ActionStatus.Falling;
        }
    }

    public bool IsFloored
    {
        get
        {
            // Broader than IsKnockedDown: dying and dead enemies count as floored too.
            return this.currentStatus == EnemyBrain.ActionStatus.Floored || this.currentStatus == EnemyBrain.ActionStatus.Kneeling || this.currentStatus == EnemyBrain.ActionStatus.Dying || this.currentStatus == EnemyBrain.ActionStatus.Dead;
        }
    }

    public bool IsNavigating
    {
        get
        {
            return this.currentStatus == EnemyBrain.ActionStatus.Navigating;
        }
    }

    public EnemyBrain.ActionStatus CurrentStatus
    {
        get
        {
            return this.currentStatus;
        }
    }

    public float FloorTime
    {
        get
        {
            // Time since groundStartTime on the real-time clock, which Time.timeScale does not
            // affect. Returns -1 when not Floored, including while Kneeling.
            return (this.currentStatus != EnemyBrain.ActionStatus.Floored) ? -1f : (Time.realtimeSinceStartup - this.groundStartTime);
        }
    }

    public float DeadTime
    {
        get
        {
            return this.deadTime;
        }
    }

    public float TotalDeathTime
    {
        get
        {
            return this.totalDeathTime;
        }
    }

    public bool DeadBlink
    {
        get
        {
            return this.deadBlink;
        }
    }

    public int Direction
    {
        get
        {
            return this.direction;
        }
    }

    public float MaxAttackDistanceX
    {
        get
        {
            // Uses defaultMaxAttackDistanceX when no attack is assigned.
            return (this.currentAttackData != null) ? this.currentAttackData.maxAttackDistanceX : this.defaultMaxAttackDistanceX;
        }
    }

    public bool CanImpale
    {
        get
        {
            // Impaling is possible only in the Tweening status, not in Tweening2.
            return this.currentStatus == EnemyBrain.ActionStatus.Tweening && this.canImpale;
        }
    }

    public Vector3 TweenDirection
    {
        get
        {
            // Normalizing a zero velocity gives the zero vector.
            return this.tweenVelocity.normalized;
        }
    }

    public bool IsTargetEncroaching()
    {
        // True when the target is inside the attack box on x, through MaxAttackDistanceX, which
        // follows the current attack, and on z, with damageTime at least 0.5. Height is ignored.
        // Example: with x limit 2 and z limit 0.5, a target 1.5 away on x and 0.3 on z counts; at
        // 2.1 on x it does not.
        return this.target != null && Mathf.Abs(this.target.position.x - this.myTransform.position.x) <= this.MaxAttackDistanceX && Mathf.Abs(this.target.position.z - this.myTransform.position.z) <= this.maxAttackDistanceZ && this.damageTime >= 0.5f;
    }

    /// <summary>
    /// Returns the first player whose HeroBrain is in the Grappling state with this enemy as
    /// GrappleTarget, or null when there is none.
    /// </summary>
    public HeroBrain GetGrapplingPlayer()
    {
        for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
        {
            HeroBrain hero = AIBlackboard.Instance.Players[i].GetComponent<HeroBrain>();
            if (hero != null)
            {
                if (hero.CurrentState == HeroBrain.ControlState.Grappling)
                {
                    if (hero.GrappleTarget == this)
                    {
                        return hero;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// False for an object without an EnemyBrain; GrapplingGround does not count as grappling here.
    /// </summary>
    public static bool GetGrappling(GameObject go)
    {
        EnemyBrain brain = go.GetComponent<EnemyBrain>();
        return brain != null && brain.currentStatus == EnemyBrain.ActionStatus.Grappling;
    }

    public float TurnReactionTime
    {
        get
        {
            return this.turnReactionTime;
        }
        set
        {
            this.turnReactionTime = value;
        }
    }

    public TimeScaleType CurrentTimeScaleType
    {
        get
        {
            return this.currentTimeScaleType;
        }
        set
        {
            this.currentTimeScaleType = value;
        }
    }

    public EnemyBrain.AttackActionData CurrentAttackData
    {
        get
        {
            return this.currentAttackData;
        }
        set
        {
            // A non-null attack resets chargeTime to -1 and raises OnStartAttack with this brain
            // and the data; assigning null raises nothing.
            this.currentAttackData = value;
            if (this.currentAttackData != null)
            {
                this.currentAttackData.chargeTime = -1f;
                if (this.OnStartAttack != null)
                {
                    this.OnStartAttack(this, this.currentAttackData);
                }
            }
        }
    }

    public Vitals Vitals
    {
        get
        {
            return this.vitals;
        }
    }

    public NavMeshAgent NavAgent
    {
        get
        {
            return this.navAgent;
        }
    }

    public CenterOfMass CenterOfMass
    {
        get
        {
            return this.centerOfMass;
        }
    }

    public ShieldBlock ShieldBlock
    {
        get
        {
            return this.shieldBlock;
        }
    }

    /// <summary>
    /// Restarts each swipe animator at frame 0 and leaves it paused. It copies attackSpeed into
    /// animSpeed and registers the swipe through AddSpriteEffectAnimation, then places it for the
    /// facing direction.
    /// </summary>
    public void PlaySwipe(EnemyBrain.AttackActionData action)
    {
        for (int i = 0; i < action.swipeAnims.Length; i++)
        {
            action.swipeAnims[i].animator.gameObject.SetActive(true);
            action.swipeAnims[i].animator.StopAndResetFrame();
            action.swipeAnims[i].animator.Play();
            action.swipeAnims[i].animator.Pause();
            action.swipeAnims[i].animSpeed = action.attackSpeed;
            action.swipeAnims[i].frame = 0;
            action.swipeAnims[i].time = 0f;
            this.AddSpriteEffectAnimation(action.swipeAnims[i]);
            Vector3 localScale = action.swipeAnims[i].animator.transform.localScale;
            Vector3 localPosition = action.swipeAnims[i].animator.transform.localPosition;
            // With overridePosition, x and y come from the swipe entry, and x and the scale are
            // mirrored when Direction < 0. Otherwise only the sign of the existing local x is
            // forced to match facing, and Abs keeps repeated calls from flipping it back. Example:
            // local x 0.8 facing left becomes -0.8 with negative scale x, and facing right again
            // gives 0.8.
            if (action.swipeAnims[i].overridePosition)
            {
                localPosition.x = action.swipeAnims[i].x;
                localPosition.y = action.swipeAnims[i].y;
                if (this.Direction < 0)
                {
                    localScale.x = -Mathf.Abs(localScale.x);
                    localPosition.x = -localPosition.x;
                }
                else
                {
                    localScale.x = Mathf.Abs(localScale.x);
                }
            }
            else if (this.Direction < 0)
            {
                localScale.x = -Mathf.Abs(localScale.x);
                localPosition.x = -Mathf.Abs(localPosition.x);
            }
            else
            {
                localScale.x = Mathf.Abs(localScale.x);
                localPosition.x = Mathf.Abs(localPosition.x);
            }
            // zOffset always replaces z and the rotation is reset, whichever branch ran above.
            localPosition.z = action.swipeAnims[i].zOffset;
            action.swipeAnims[i].animator.transform.localRotation = Quaternion.identity;
            action.swipeAnims[i].animator.transform.localScale = localScale;
            action.swipeAnims[i].animator.transform.localPosition = localPosition;
        }
    }

    /// <summary>
    /// The base class returns true; overrides can return false.
    /// </summary>
    public virtual bool PreGrapple(HeroBrain grappler)
    {
        return true;
    }

    public virtual bool PreGrappleThrow(HeroBrain grappler)
    {
        return true;
    }

    /// <summary>
    /// Does nothing when vitals report death. Otherwise it adds the HUD entry or warns, drops every
    /// queued action, stops shaking and records grappleStartPos, then sets one of two grapple
    /// poses.
    /// </summary>
    public virtual void NotifyGrappling(bool onGround = false)
    {
        if (!this.vitals.IsDead)
        {
            if (this.hudPrefab != null)
            {
                SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, this.hudPrefab);
            }
            else
            {
                Debug.LogWarning("No hud prefab assigned to enemy");
            }
            this.InterruptAll();
            ShakeEffect.Stop(base.gameObject);
            this.animatedObject.localPosition = Vector3.zero;
            this.grappleStartPos = this.myTransform.position;
            if (onGround)
            {
                this.currentStatus = EnemyBrain.ActionStatus.GrapplingGround;
                if (this.shadowController != null)
                {
                    this.shadowController.useOffsetTransform = true;
                }
                this.enemyAnimation.grappling = false;
                this.enemyAnimation.enabled = false;
                // On the ground the animation driver is disabled and the knocked-down clip is set
                // 0.01 before its end with a time scale of 0. The zero-delta Update processes the
                // new entry without advancing time, so the pose holds.
                Spine.Animation knockedDownAnimation = this.enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(this.knockedDownAnimName);
                float endTime = knockedDownAnimation.Duration - 0.01f;
                TrackEntry trackEntry = this.enemyAnimation.spineAnimation.state.SetAnimation(0, this.knockedDownAnimName, false);
                trackEntry.Time = endTime;
                trackEntry.TimeScaleType = this.currentTimeScaleType;
                trackEntry.TimeScale = 0f;
                this.enemyAnimation.spineAnimation.state.Update(0f);
            }
            else
            {
                this.animatedObject.localPosition = Vector3.zero;
                this.enemyAnimation.spineAnimation.state.ClearTracks();
                // Standing grapple: tracks are cleared and the animation driver is re-enabled with
                // its grappling flag set and looping forced.
                this.currentStatus = EnemyBrain.ActionStatus.Grappling;
                this.enemyAnimation.enabled = true;
                this.enemyAnimation.grappling = true;
                this.enemyAnimation.ForceLooped();
            }
            this.grappleTime = 0f;
            // Any attack in progress is torn down: swipes are stopped and deactivated and the
            // attack zone is hidden. currentAttackData is then nulled directly, bypassing the
            // property setter.
            if (this.currentAttackData != null)
            {
                if (this.currentAttackData.swipeAnims != null)
                {
                    for (int i = 0; i < this.currentAttackData.swipeAnims.Length; i++)
                    {
                        this.currentAttackData.swipeAnims[i].animator.Stop();
                        this.currentAttackData.swipeAnims[i].Active = false;
                    }
                }
                if (this.currentAttackData.attackZone != null)
                {
                    this.currentAttackData.attackZone.gameObject.SetActive(false);
                }
                this.currentAttackData = null;
            }
        }
    }

    /// <summary>
    /// Runs two independent steps. First, an enemy with health above 0 has blocking cleared and
    /// moves from a standing grapple to Navigating. Then a ground grapple ends Floored with
    /// floorTime 100 if dead, or plays the kneel animation and starts knockdown recovery if alive.
    /// </summary>
    public virtual void NotifyEndGrappling()
    {
        if (this.vitals.Health > 0f)
        {
            this.enemyAnimation.blocking = false;
            // A blockTime of -1 with isBlocking false resets any shield block that was in
            // progress.
            ShieldBlock block = base.GetComponent<ShieldBlock>();
            if (block != null)
            {
                block.blockTime = -1f;
                block.isBlocking = false;
            }
            if (this.currentStatus == EnemyBrain.ActionStatus.Grappling)
            {
                this.currentStatus = EnemyBrain.ActionStatus.Navigating;
                this.enemyAnimation.grappling = false;
                this.enemyAnimation.ForceLooped();
            }
        }
        if (this.currentStatus == EnemyBrain.ActionStatus.GrapplingGround)
        {
            if (this.vitals.IsDead)
            {
                this.currentStatus = EnemyBrain.ActionStatus.Floored;
                this.floorTime = 100f;
            }
            else
            {
                this.enemyAnimation.enabled = true;
                this.enemyAnimation.PlayOnce(this.kneelAnimName, 0f, 0.65f, 0f, 0f);
                this.currentStatus = EnemyBrain.ActionStatus.Kneeling;
                this.NotifyStartKnockdownRecover();
            }
        }
    }

    /// <summary>
    /// Empty in the base class.
    /// </summary>
    public virtual void NotifyDodgeTarget()
    {
    }

    /// <summary>
    /// An inspired enemy carries the Inspired prompt over its head until the inspiration ends.
    /// </summary>
    protected virtual void OnInspiredStart(float duration)
    {
        // Removing any existing prompt first keeps at most one Inspired prompt per enemy.
        this.OnInspiredEnd();
        this.inspirePromptId = SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(this, StaticPromptType.Inspired, default(Vector3), -1f);
    }

    /// <summary>
    /// The id is emptied after destroying the prompt, so a second call does nothing.
    /// </summary>
    protected virtual void OnInspiredEnd()
    {
        if (!string.IsNullOrEmpty(this.inspirePromptId))
        {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(this.inspirePromptId);
            this.inspirePromptId = string.Empty;
        }
    }

    /// <summary>
    /// Update advances each swipe at the attack speed; an animator already in the list keeps its
    /// one entry.
    /// </summary>
    private void AddSpriteEffectAnimation(SpriteEffectAnimation spriteEffect)
    {
        for (int i = 0; i < this.spriteEffectAnimations.Count; i++)
        {
            if (this.spriteEffectAnimations[i].animator == spriteEffect.animator)
            {
                return;
            }
        }
        this.spriteEffectAnimations.Add(spriteEffect);
    }

    /// <summary>
    /// Hooks for enemies whose gear changes what they can lose: run before a slot is picked (to
    /// set the slots' priorities), on the slot about to be severed, and before the drops are rolled.
    /// </summary>
    protected virtual void UpdateAllDismembers()
    {
    }

    protected virtual void UpdateDismemberSlot(DismemberSlot slot)
    {
    }

    protected virtual void UpdateDrops()
    {
    }
}
