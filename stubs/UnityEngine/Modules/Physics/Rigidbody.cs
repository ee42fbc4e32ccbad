// Stand-in for Unity's Rigidbody and Rigidbody2D (no physics engine): their state holds what is set;
// a force changes the velocity but nothing moves the body.
using System;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionZ = 8
	}

	public class Rigidbody : Component
	{
		bool sleeping;

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1f;
		public RigidbodyConstraints constraints;
		public Vector3 inertiaTensor = Vector3.one;
		public Quaternion inertiaTensorRotation = Quaternion.identity;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position) { this.position = position; }

		public void AddForce(Vector3 force)
		{
			if (isKinematic) return;
			velocity += force / mass * Time.fixedDeltaTime;
			sleeping = false;
		}

		public void WakeUp() { sleeping = false; }
		public bool IsSleeping() => sleeping;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
	}
}
