// Stand-in for Unity's ParticleSystem (no particles are simulated): playing state, settings and the
// emission module hold their values; there are never live particles or collision events.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1
	}

	public struct ParticleCollisionEvent
	{
		public Vector3 intersection { get; set; }
	}

	public class ParticleSystem : Component
	{
		bool playing;
		bool paused;
		bool emissionEnabled = true;

		public bool playOnAwake = true;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace;
		public int particleCount => 0;

		public EmissionModule emission => new EmissionModule(this);

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled
			{
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
		}

		ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.playing = true;
				ps.paused = false;
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.playing = false;
				ps.paused = false;
			}
		}

		public void Pause(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.paused = ps.playing;
			}
		}

		/// <summary>
		/// Empty body: there are no particles to remove, whereas Unity's Clear removes the live
		/// particles of this system, and of its children when withChildren is true.
		/// </summary>
		public void Clear(bool withChildren = true) { }

		// Leaves the system paused, as the engine does; there is nothing to advance.
		public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.playing = true;
				ps.paused = true;
			}
		}

		public int GetParticles(Particle[] particles) => 0;

		public int GetSafeCollisionEventSize() => 0;

		public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents) => 0;
	}
}
