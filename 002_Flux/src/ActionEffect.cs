/*
 * Spawns effect prefabs described by ActionEffectData at a transform, either at once or after a
 * delay. CreateAllActionEffects filters an array by trigger time and passes each match to
 * CreateActionEffect. That method checks the gore and detail settings, then either calls
 * CreateEffectPrefab directly or builds a placeholder GameObject carrying this component. The
 * placeholder counts time in Update and spawns the prefab, then destroys itself, once the delay
 * has passed. CreateEffectPrefab picks a random prefab, spawns it from a pool or instantiates it,
 * restarts its particles and adds helpers for auto-destroy, following, foreground and tint.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

public class ActionEffect : MonoBehaviour {

    public ActionEffectData effectData;

    /// <summary>
    /// Stays false until the first Update in which effectData is set; CreateActionEffect assigns
    /// effectData right after AddComponent, so the first Update already sees it.
    /// </summary>
    bool started = false;
	
    /// <summary>
    /// Seconds counted with TimeUtils.deltaTime since Init, compared against effectData.delay.
    /// </summary>
    float delayTime;

    /// <summary>
    /// Set only on delayed placeholders; it becomes the follow target of the spawned effect when
    /// attachToParent is on.
    /// </summary>
    Transform parentTarget = null;
    Vector3 rotation = Vector3.zero, offset = Vector3.zero;

    void Init()
    {
        delayTime = 0.0f;

        started = true;
    }

    /// <summary>
    /// Shared by every instance; it maps each effect data asset to the transform of the latest
    /// delayed placeholder made for it.
    /// </summary>
    private static Dictionary<ActionEffectData, Transform> lastEffects = new Dictionary<ActionEffectData, Transform>();

    void Update()
    {
        if (!started && effectData != null)
        {
            Init();
        }

        if (started)
        {
            delayTime += TimeUtils.deltaTime;
            // With delay 0.5 and a steady deltaTime of 0.016, the total is 0.496 after 31 frames
            // and 0.512 after 32, so the effect spawns on the 32nd frame.
            if (delayTime >= effectData.delay)
            {
                // The placeholder's position and rotation already include every offset, so they
                // are passed on unchanged.
                CreateEffectPrefab(effectData, transform.position, transform.rotation, parentTarget);
                Destroy(this.gameObject);
            }
        }
    }

    static GameObject CreateEffectPrefab(ActionEffectData effectData, Vector3 pos, Quaternion rot, Transform target)
    {
        GameObject prefab = null;
        Transform spawned = null;

        if (effectData.prefabChoices != null && effectData.prefabChoices.Length > 0)
        {
            // The int overload of Random.Range excludes the upper bound, so any index from 0 to
            // Length-1 can be chosen.
            prefab = effectData.prefabChoices[Random.Range(0, effectData.prefabChoices.Length)];
        }

        if (prefab != null)
        {
            if (effectData.isPooled)
            {
                // poolName must name a pool that already exists in PoolManager.Pools.
                spawned = PoolManager.Pools[effectData.poolName].Spawn(prefab, pos, rot);
            }
            else
            {
                spawned = ((GameObject)Instantiate(prefab, pos, rot)).transform;
            }
            
            // Pooled instances get effectScale even when useScale is off.
            if (effectData.useScale || effectData.isPooled)
            {
                spawned.localScale = effectData.effectScale;
            }

            {
                // Each system, including children, is stopped and cleared so that it restarts from
                // empty; only systems marked playOnAwake are played again.
                ParticleSystem[] systems = spawned.GetComponentsInChildren<ParticleSystem>();

                for (int i = 0; i < systems.Length; i++)
                {
                    systems[i].Stop(true);
                    systems[i].Clear();

                    if (systems[i].playOnAwake)
                    {
                        systems[i].Play(true);
                    }
                }
            }

            if (effectData.addAutoDestroy)
            {
                // An existing TimedDestroy on the prefab is reused rather than duplicated, and its
                // delay is overwritten.
                TimedDestroy despawner = spawned.GetComponent<TimedDestroy>();

                if (despawner == null)
                {
                    despawner = spawned.gameObject.AddComponent<TimedDestroy>();
                }

                despawner.delay = effectData.autoDestroyDelay;
            }

            // Immediate spawns pass the source transform as target and delayed ones pass
            // parentTarget, so following needs a non-null target in both paths.
            if (effectData.attachToParent && target != null)
            {
                FollowWithOffset follower = spawned.GetComponent<FollowWithOffset>();

                if (follower == null)
                {
                    follower = spawned.gameObject.AddComponent<FollowWithOffset>();
                }

                follower.target = target;
                follower.localOffset = effectData.offsetPosition;
                follower.globalOffset = effectData.globalOffsetPosition;
                follower.localRotationOffset = effectData.offsetRotation;
                follower.followRotation = effectData.inheritRotation;
            }
            
			if (effectData.transformToForeground)
            {
				TransformToForeground t = spawned.gameObject.AddComponent<TransformToForeground>();
			}
            
			if (effectData.tintSprites)
            {
				// Every tk2dSprite under the spawned object, at any depth, takes the same tint
				// color.
				tk2dSprite[] sprites = spawned.GetComponentsInChildren<tk2dSprite>();
				for (int i = 0; i < sprites.Length; ++i) {
					sprites[i].color = effectData.tintColor;
				}
			}
            
			return spawned.gameObject;
		}

        // Reached when there are no prefab choices or when the chosen entry is null.
        Debug.LogError("No prefab choices for action effect");

        return null;
    }

    public static GameObject CreateActionEffect(ActionEffectData effectData, Transform t, Vector3 offset = new Vector3(), Vector3 rotation = new Vector3(), bool allowGoreEffects = true)
    {
        Transform lastEffect = null;
        lastEffects.TryGetValue(effectData, out lastEffect);

        // Non-gore effects pass this test. Gore effects need both the global dismemberment setting
        // and the caller's allowGoreEffects flag.
        bool canSpawn = (GlobalVariables.dismembermentEnabled && allowGoreEffects) || !effectData.isGore;

        // The detail-level check can still block an effect that passed the gore test.
        if(GlobalVariables.environmentDetail < effectData.minDetailLevel)
        {
            canSpawn = false;
        }

        if (canSpawn)
        {
            if (effectData.delay <= 0.0f)
            {
                // The rotation is the data's Euler offset, put in the source's frame when
                // inheritRotation is set, then turned further by the caller's extra rotation.
                Quaternion effectRot = Quaternion.Euler(effectData.offsetRotation);

                // Local offsets are rotated by the source, and globalOffsetPosition is added in
                // world space. For a source at the origin turned 180° about Y, with offsetPosition
                // (1,0,0) and global (0,1,0), the effect lands at (-1,1,0).
                return CreateEffectPrefab(effectData, t.position + t.rotation * (effectData.offsetPosition + offset) + effectData.globalOffsetPosition, 
                                                      (effectData.inheritRotation ? t.rotation * effectRot : effectRot) * Quaternion.Euler(rotation),
                                                      t);
            }
            else
            {
                // A delayed effect becomes an empty object placed now; its Update spawns the real
                // prefab once the delay has passed.
                GameObject newObj = new GameObject("ActionEffect");
                ActionEffect actionEffect = newObj.AddComponent<ActionEffect>();
                actionEffect.effectData = effectData;
                actionEffect.parentTarget = t;

                Quaternion effectRot = Quaternion.Euler(effectData.offsetRotation);

                newObj.transform.position = t.position + t.rotation * (effectData.offsetPosition + offset) + effectData.globalOffsetPosition;
                newObj.transform.rotation = (effectData.inheritRotation ? t.rotation * effectRot : effectRot) * Quaternion.Euler(rotation);

                if(effectData.useScale)
                {
                    newObj.transform.localScale = effectData.effectScale;
                }

                lastEffects[effectData] = newObj.transform;

                return newObj;
            }
        }

        // Returns null when the gore or detail checks block the effect.
        return null;
    }

    public static void CreateAllActionEffects(ActionEffectData[] effectDatas, ActionEffectData.TriggerTime trigger, Transform t, Vector3 offset = new Vector3(), Vector3 rotation = new Vector3())
    {
        foreach (ActionEffectData effectData in effectDatas)
        {
            // Entries without prefab choices are logged and skipped whatever their trigger.
            if (effectData.prefabChoices == null || effectData.prefabChoices.Length == 0)
            {
                Debug.Log("ActionEffect::CreateAllActionEffects: effect prefab NULL: " + t.gameObject.name);
            }
            else
            {
                if (effectData.trigger == trigger)
                {
                    CreateActionEffect(effectData, t, offset, rotation);
                }
            }
        }
    }
}
