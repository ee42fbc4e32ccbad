// Stand-in for Unity's colliders and collision reports (no physics engine): a collider is its world
// bounds, which follow from the transform; Physics queries and trigger messages test those bounds.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		public PhysicMaterial material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

		/// The Rigidbody on this object or the nearest parent, as the engine attaches a collider to one.
		internal Rigidbody Body
		{
			get
			{
				for (Transform t = transform; (object)t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if ((object)body != null)
						return body;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				Vector3 half = s * 0.5f;
				Vector3 mid = transform.TransformPoint(center);
				Bounds b = new Bounds(mid, Vector3.zero);
				// the box's eight corners, turned with the transform
				for (int i = 0; i < 8; i++)
				{
					Vector3 c = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
					b.Encapsulate(mid + transform.rotation * c);
				}
				return b;
			}
		}
	}

	public class PhysicMaterial : Object
	{
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Collider otherCollider { get; set; }
	}

	public class Collision
	{
		public Collider collider { get; set; }
		public Vector3 relativeVelocity { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Transform transform => collider != null ? collider.transform : null;
	}
}
