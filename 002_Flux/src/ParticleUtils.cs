/*
 * Stops and clears, or switches on or off, the particle systems on an object and its active
 * descendants; the PlaygroundParticlesC components only get their emit flag set.
 */
using UnityEngine;

public class ParticleUtils {

	public static void ClearParticles(GameObject go)
	{
		ParticleSystem[] pts = go.GetComponentsInChildren<ParticleSystem>();
		foreach (var pt in pts) 
		{
			pt.Stop();
			pt.Clear();
		}
	}
    public static void SetParticlesActive(GameObject go,bool active,float warmupTime=2)
    {
        var particleSystems = go.GetComponentsInChildren<ParticleSystem>();
        foreach (var pt in particleSystems)
        {
            var emission = pt.emission;
            emission.enabled = active;
            if (active)
            {
                if (warmupTime > 0)
                    pt.Simulate(warmupTime, true);
                pt.Play();
            }
            else
            {
                pt.Stop();
            }
        }

        var particlePlaygrounds = go.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
        foreach (var particle in particlePlaygrounds)
        {
            particle.emit = active;
        }
    }
}
