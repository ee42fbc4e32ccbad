/*
 * Spawns up to three wolves around a hero and tracks them until their targets die. Callers
 * register enemies with AddTarget, then call SpawnWolves, which finds nav-mesh points at the
 * camera's two x limits that can path back to the hero, sorts targets nearest first and sends one
 * wolf at each of the first three. If some target lacks the instant-kill flag, the remaining slots
 * up to three go to wolves chasing the nearest such target. IsFinished, DestroyWolves and the
 * count properties read the same wolves list afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class WolfPack
{
    public bool canSlowPlayers;
    private List<EnemyBrain> targets = new List<EnemyBrain>();
    private List<WolfBrain> wolves = new List<WolfBrain>();
    /// <summary>
    /// Static, so every pack shares it: the prefab is loaded on the first SpawnWolves call and
    /// reused while it is non-null.
    /// </summary>
    private static GameObject wolfPrefab = null;

    public WolfPack()
    {

    }

    public void AddTarget(EnemyBrain brain)
    {
        // Duplicates are not filtered, so a brain added twice can receive two wolves.
        targets.Add(brain);
    }

    public void PlaySpawnSounds()
    {
        if (wolves.Count > 0)
        {
            AudioEffect.PlaySound(wolves[0].gameObject, AudioEffect.AudioEffectType.Spawn);
        }
    }

    public int SpawnWolves(HeroBrain source, float moveLockTime = 0.25f)
    {
        List<Vector3> validSpawnPoints = new List<Vector3>();

        Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-3.5f);
        NavMeshPath navPath = new NavMeshPath();

        Vector3 sourcePos = Vector3.zero;
        // Projects the hero onto the nav mesh by casting from one unit above to five below; if
        // that fails the raw position becomes the path goal.
        if (!NavUtils.Cast(source.transform.position + Vector3.up, source.transform.position - Vector3.up * 5f, int.MaxValue, 1.0f, out sourcePos))
        {
            sourcePos = source.transform.position;
        }

        // Generate spawn points around the camera bounds. Check that they are connected to the heroBrain via the nav mesh
        int deltaZ = 10;
        // deltaZ / 2 is integer division, giving 5, so t runs from z - 5 to z + 4.5 in 0.5 steps:
        // twenty rows, each testing one left and one right point.
        for (float t = source.transform.position.z - (deltaZ/2); t < source.transform.position.z + (deltaZ / 2); t += 0.5f)
        {
            Vector3 navPos = Vector3.zero;
            // The two components of cameraBounds serve as the left and right x positions, each
            // jittered by up to one unit.
            Vector3 spawnLeft = new Vector3(cameraBounds.x + Random.Range(-1f, 1f), source.transform.position.y, t);

            if (NavUtils.Cast(spawnLeft + Vector3.up * 5f, spawnLeft - Vector3.up * 5f, int.MaxValue, 1.0f, out navPos))
            {
                navPath.ClearCorners();
                // Only points with a complete nav path to the hero are kept, which drops points on
                // disconnected nav areas.
                if (NavMesh.CalculatePath(navPos, sourcePos, int.MaxValue, navPath) && navPath.status == NavMeshPathStatus.PathComplete)
                {
                    validSpawnPoints.Add(navPos);
                }
            }
            Vector3 spawnRight = new Vector3(cameraBounds.y + Random.Range(-1f, 1f), source.transform.position.y, t);
            if (NavUtils.Cast(spawnRight + Vector3.up * 5f, spawnRight - Vector3.up * 5f, int.MaxValue, 1.0f, out navPos))
            {
                navPath.ClearCorners();
                if (NavMesh.CalculatePath(navPos, sourcePos, int.MaxValue, navPath) && navPath.status == NavMeshPathStatus.PathComplete)
                {
                    validSpawnPoints.Add(navPos);
                }
            }
        }
        

        // With no reachable point, wolves spawn at the hero's nav position; this also keeps the
        // Random.Range picks below from indexing an empty list.
        if(validSpawnPoints.Count == 0)
        {
            validSpawnPoints.Add(sourcePos);
        }

        // sort the targets
        targets.Sort(delegate (EnemyBrain go1, EnemyBrain go2)
        {
            // Nearest first; the difference is scaled by 100 and rounded, so distances differing
            // by less than about 0.005 compare as equal.
            return Mathf.RoundToInt(100f * (Vector3.Distance(go1.transform.position, source.transform.position) -
                Vector3.Distance(go2.transform.position, source.transform.position)));
        });


        // Spawn the wolves
        if (wolfPrefab == null)
        {
            wolfPrefab = (GameObject)Resources.Load("Characters/SpecialCharacter-Wolf");
        }
        GameObject wolfTemplate = wolfPrefab;
        for (int i = 0; i < targets.Count && i < 3; i++)
        {
            // Determine spawn point, pick the one closest to the target
            Vector3 spawnPoint = validSpawnPoints[Random.Range(0, validSpawnPoints.Count)];
            float closestDist = float.MaxValue;
            for (int k = 0; k < validSpawnPoints.Count; k++)
            {
                float distToTarget = Vector3.Distance(targets[i].transform.position, validSpawnPoints[k]);
                if (distToTarget < closestDist)
                {
                    spawnPoint = validSpawnPoints[k];
                    closestDist = distToTarget;
                }
            }

            GameObject go = Object.Instantiate(wolfTemplate, spawnPoint, Quaternion.identity);

            WolfBrain wolfBrain = go.GetComponent<WolfBrain>();
            if (wolfBrain != null)
            {
                // For i = 0, 1, 2 this adds -1, 0 and +1 to runSpeed.
                wolfBrain.runSpeed += -1f + i; // Hack to get the order right and make sure they don't bunch up
                wolfBrain.target = targets[i];
                wolfBrain.source = source;
                // A wolf whose StartAttack returns false is destroyed and not counted, so fewer
                // than three can be kept.
                if (wolfBrain.StartAttack())
                {
                    wolfBrain.MoveLockTime = moveLockTime;
                    wolves.Add(wolfBrain);
                }
                else
                {
                    Object.Destroy(go);
                }
            }
        }

        // Check for targets that will not get instantly killed (not d-arm, assassin, or slayer)
        EnemyBrain otherTarget = null;
        // Because targets are sorted, this finds the nearest target without the instant-kill flag.
        for(int i = 0; i < targets.Count; i++)
        {
            if (!targets[i].wolfInstantKill)
            {
                otherTarget = targets[i];
                break;
            }
        }

        // If we aren't going to instakill, spawn more wolves after a delay
        if (otherTarget != null)
        {
            // Starts from the wolves already kept, so the pack tops up to three; i also sets each
            // slot's runSpeed offset.
            for (int i = wolves.Count; i < 3; i++)
            {

                // Determine spawn point, check for ones too close
                Vector3 spawnPoint = validSpawnPoints[Random.Range(0, validSpawnPoints.Count)];
                // Up to ten random picks are tried; after the tenth, the last pick is used even if
                // it lies within one unit of a wolf.
                for (int j = 0; j < 10; j++)
                {
                    bool currSpawnCanceled = false;
                    for (int k = 0; k < wolves.Count && !currSpawnCanceled; k++)
                    {
                        if (Vector3.Distance(wolves[k].transform.position, spawnPoint) < 1f)
                        {
                            Debug.Log("Too close to existing spawn point!");
                            currSpawnCanceled = true;
                        }
                    }
                    if (currSpawnCanceled)
                    {
                        spawnPoint = validSpawnPoints[Random.Range(0, validSpawnPoints.Count)];
                    }
                    else
                    {
                        break;
                    }
                }

                GameObject go = Object.Instantiate(wolfTemplate, spawnPoint, Quaternion.identity);
                WolfBrain wolfBrain = go.GetComponent<WolfBrain>();
                if (wolfBrain != null)
                {
                    wolfBrain.runSpeed += -1f + i; // Hack to get the order right and make sure they don't bunch up
                    wolfBrain.target = otherTarget;
                    wolfBrain.source = source;

                    if (wolfBrain.StartAttack())
                    {
                        wolfBrain.MoveLockTime = moveLockTime;
                        wolves.Add(wolfBrain);
                    }
                    else
                    {
                        Object.Destroy(go);
                    }
                }

            }
        }

        // The list is never cleared, so wolves from earlier calls on this pack are counted too.
        return wolves.Count;
    }

    public void DestroyWolves()
    {
        for (int i = 0; i < wolves.Count; i++)
        {
            if (wolves[i] != null)
            {
                Object.Destroy(wolves[i].gameObject);
                // Slots are nulled rather than removed, so WolfCount still reports the old count
                // afterwards.
                wolves[i] = null;
            }
        }
    }

    public bool IsFinished
    {
        // Null slots are skipped, so this is true for an empty pack or one whose wolves were
        // destroyed.
        get
        {
            for (int i = 0; i < wolves.Count; i++)
            {
                if (wolves[i] != null)
                {
                    if (!wolves[i].TargetDead)
                        return false;
                }
            }
            return true;
        }
    }

    public int TargetCount
    {
        get { return targets.Count; }
    }

    public int WolfCount
    {
        get { return wolves.Count; }
    }
}
