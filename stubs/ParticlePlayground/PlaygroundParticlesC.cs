// Stand-in for Particle Playground's particle system component (no particles): whether it emits.
using UnityEngine;

namespace ParticlePlayground
{
	public class PlaygroundParticlesC : MonoBehaviour
	{
		public bool emit = true;
	}
}
