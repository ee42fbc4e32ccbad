/*
 * Spreads a fire hazard outward across navigable ground from one starting hazard and destroys
 * itself once every hazard it spawned is gone. Start places the first hazard, and each Update
 * banks energy over world time; when both the cooldown and the bank allow, it tries up to eight
 * neighbour positions around each living hazard and pays energyPerSpread for each successful
 * spawn. SpawnNewHazard snaps each candidate to the nav surface and rejects any that lie near a
 * spot already used, so burned-out spots are not refilled. The hazard list is compacted every
 * frame, and an empty list is what ends the pool.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

public class FlamePool : MonoBehaviour
{
    public GameObject startingHazardPrefab;
    public GameObject spreadHazardPrefab;

    public float energyPerSecond;
    public float spreadEnergy = 1.0f;
    public float energyPerSpread;

    public float spreadCooldown = 1.0f;
    public float spreadDistance = 1.0f;
    public float spreadCheckDistance = 0.5f;

    public float varianceX;
    public float varianceZ;

    public string hazardSpawnSoundName = string.Empty;
    public string loopingSoundName = string.Empty;

    /// <summary>
    /// Seconds since the last spread pass; it is reset only when a pass actually runs.
    /// </summary>
    private float currentTime;
    /// <summary>
    /// Live spawned hazards; an entry becomes null when its hazard is destroyed and is removed at
    /// the end of Update.
    /// </summary>
    private List<GameObject> currentHazards = new List<GameObject>();
    /// <summary>
    /// Every position ever used, kept even after its hazard dies, so SpawnNewHazard never places a
    /// hazard within spreadCheckDistance of an old spot.
    /// </summary>
    private List<Vector3> oldHazardPositions = new List<Vector3>();
    private SoundGroupVariation loopingVariation;

    void Start()
    {
        // Seeds both lists with the first hazard, so spreading starts from it and its own spot
        // counts as used.
        GameObject spawnObj = GameObject.Instantiate(startingHazardPrefab,transform.position,Quaternion.identity);
        currentHazards.Add(spawnObj);
        oldHazardPositions.Add(transform.position);
    }

	void Update()
	{
        //Space out energy over a second because we want to time the spawns.
        spreadEnergy += energyPerSecond * TimeUtils.GetDeltaTime(TimeScaleType.World);
        // Time is accumulated even while energy is short, so a pass runs on the first frame that
        // energy catches up.
        currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);

		// Example with the default spreadEnergy of 1, energyPerSecond 2, energyPerSpread 1 and
		// spreadCooldown 1: after one second the bank holds 3, so up to three hazards can spawn in
		// that pass.
		if(currentTime >= spreadCooldown && spreadEnergy >= energyPerSpread)
        {
			currentTime = 0;

            bool spawned = false;
            // Count is captured before the loop, so hazards added during this pass are not spread
            // from until the next pass.
            int count = currentHazards.Count;
            for (int i = 0; i < count; i++)
            {
                //The first few might have died, we don't want to stop just becaue one, or two objects are dead.
                if(currentHazards[i] != null)
                {
                // Neighbours are tried in the order +x, -x, +z, -z, then the four diagonals. Each
                // attempt is made only while the bank still covers energyPerSpread, and energy is
                // paid only when a spawn succeeds.
                Vector3 spawnPos = currentHazards[i].transform.position + Vector3.right * spreadDistance;
                if (spreadEnergy >= energyPerSpread)
                {
                    if (SpawnNewHazard(spawnPos))
                    {
                        spreadEnergy -= energyPerSpread;
                        spawned = true;
                    }
                    }

                    spawnPos = currentHazards[i].transform.position - Vector3.right * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                            spawned = true;
                        }
                    }

                    spawnPos = currentHazards[i].transform.position + Vector3.forward * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                            spawned = true;
                        }
                    }

                    spawnPos = currentHazards[i].transform.position - Vector3.forward * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                            spawned = true;
                        }
                    }

                    // The diagonal is normalized, so diagonal neighbours sit spreadDistance away
                    // rather than about 1.41 times that distance.
                    spawnPos = currentHazards[i].transform.position + (Vector3.forward + Vector3.right).normalized * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                            spawned = true;
                        }
                    }

                    spawnPos = currentHazards[i].transform.position - (Vector3.forward + Vector3.right).normalized * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                            spawned = true;
                        }
                    }

                    spawnPos = currentHazards[i].transform.position + (Vector3.forward - Vector3.right).normalized * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                            spawned = true;
                        }
                    }

                    spawnPos = currentHazards[i].transform.position - (Vector3.forward - Vector3.right).normalized * spreadDistance;
                    if (spreadEnergy >= energyPerSpread)
                    {
                        if (SpawnNewHazard(spawnPos))
                        {
                            spreadEnergy -= energyPerSpread;
                        spawned = true;
                    }
                }
                }
            }
            // One spawn sound plays per pass, at the pool's own transform, however many hazards
            // appeared.
            if(spawned && !string.IsNullOrEmpty(hazardSpawnSoundName))
                MasterAudio.PlaySound3DAtTransform(hazardSpawnSoundName, transform);
        }

        if(!string.IsNullOrEmpty(loopingSoundName))
        {
            //Need to make sure that it is playing. Some sounds may end and stop so this is here.
            if (loopingVariation == null || !loopingVariation.IsPlaying)
                loopingVariation = MasterAudio.PlaySound3DAtTransform(loopingSoundName, transform).ActingVariation;
        }
        
        // Removes null entries in place and advances the index only past live ones. destroy stays
        // true only if no live hazard was found, which includes an empty list.
        bool destroy = true;
        int i2 = 0;
        while(i2 < currentHazards.Count)
        {
            if(currentHazards[i2] == null)
            {
                currentHazards.RemoveAt(i2);
            }
            else
            {
                i2++;
                destroy = false;
            }
        }
        if (destroy)
        {
            // Stops every sound on this transform, including the looping one, before the pool
            // removes itself.
            MasterAudio.StopAllSoundsOfTransform(transform);
            //I don't like this destroying, but for now it is what we want because
            //we are going for a one time use object.
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// True when pos lies within spreadCheckDistance of any recorded position; this is a linear
    /// scan over every spot ever used.
    /// </summary>
    private bool ContainsPosition(Vector3 pos)
    {
        for (int j = 0; j < oldHazardPositions.Count; j++)
            if (Vector3.Distance(oldHazardPositions[j], pos) <= spreadCheckDistance)
                return true;

        return false;
    }
    /// <summary>
    /// Returns true only when a hazard was created, which is what lets Update charge energy for it.
    /// </summary>
    private bool SpawnNewHazard(Vector3 pos)
    {
        //We look for the nearest navigable position.
        Vector3 raycastPos = Vector3.zero;
        // The nearest navigable point is searched within spreadCheckDistance of pos. The candidate
        // fails if no point is found or if the point is near an earlier spot.
        if (NavUtils.GetNearestPosition(pos,spreadCheckDistance, int.MaxValue,out raycastPos) && !ContainsPosition(raycastPos))
        {
            // Jitter is applied after the duplicate check, and the jittered point is what gets
            // recorded in oldHazardPositions.
            raycastPos.x += Random.Range(-varianceX, varianceX);
            raycastPos.z += Random.Range(-varianceZ, varianceZ);
            GameObject spawnObj = GameObject.Instantiate(spreadHazardPrefab, raycastPos, Quaternion.identity);
            // Fires the Spawn action effects on each spread hazard; the starting hazard placed in
            // Start does not go through this path.
            CustomActionData.CreateAllActionEffects(spawnObj, CustomActionData.ActionDataType.Spawn, ActionEffectData.TriggerTime.Start, spawnObj.transform, Vector3.zero, Vector3.zero);
            currentHazards.Add(spawnObj);
            oldHazardPositions.Add(raycastPos);
            return true;
        }
        return false;
    }
}
