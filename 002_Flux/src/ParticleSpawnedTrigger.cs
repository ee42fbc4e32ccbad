/*
 * Fires the inherited trigger on frames when the watched particle system's live count rises above
 * the previous frame's. Optionally a child helper object is moved to the newest particle and used
 * as the source; otherwise the system's own object is the source. Counts are compared only while
 * the system is active in the hierarchy and triggering is allowed, and the last count is reset on
 * enable.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Particle Spawned Trigger")]
public class ParticleSpawnedTrigger : TriggerBase
{
    public ParticleSystem targetSystem;
    public bool useParticlePositionAsTriggerObject;

    private Transform particleRootObject;
    private int lastParticleCount = 0;
    /// <summary>
    /// Buffer sized once in OnEnable to the system's maximum, and only when particle positions are
    /// used.
    /// </summary>
    private ParticleSystem.Particle[] particles = null;

    private void OnEnable()
    {
        lastParticleCount = 0;
        if (particles == null && targetSystem != null && useParticlePositionAsTriggerObject)
        {
            particles = new ParticleSystem.Particle[targetSystem.maxParticles];
        }
    }

    private void Update()
    {
        // The helper is created lazily in Update and parented to this object.
        if (useParticlePositionAsTriggerObject && particleRootObject == null)
        {
            GameObject go = new GameObject("ParticleRootObject");
            particleRootObject = go.transform;
            particleRootObject.SetParent(transform);
            particleRootObject.localPosition = Vector3.zero;
        }

        if (targetSystem != null && targetSystem.gameObject.activeInHierarchy && canTrigger)
        {
            int currParticleCount = targetSystem.particleCount;
            // Only net growth is detected. If 3 particles spawn while 3 die, the count is
            // unchanged and nothing fires.
            if (currParticleCount > lastParticleCount)
            {
                if (useParticlePositionAsTriggerObject)
                {
                    Vector3 pos = targetSystem.transform.position;
                    int particleCount = targetSystem.GetParticles(particles);
                    float maxTime = float.MaxValue;
                    for (int i = 0; i < particleCount; i++)
                    {
                        // Age is start lifetime minus remaining lifetime. The smallest age marks
                        // the most recently spawned particle.
                        float time = particles[i].startLifetime - particles[i].remainingLifetime;
                        if (time < maxTime)
                        {
                            maxTime = time;
                            pos = particles[i].position;
                        }
                    }
                    // Local-space particle positions are converted through the system's transform;
                    // world-space ones are used as they are.
                    particleRootObject.position = (targetSystem.simulationSpace == ParticleSystemSimulationSpace.World ? pos : targetSystem.transform.TransformPoint(pos));
                }

                Trigger(useParticlePositionAsTriggerObject ? particleRootObject.gameObject : targetSystem.gameObject, null);
            }
            lastParticleCount = currParticleCount;
        }
    }
}
