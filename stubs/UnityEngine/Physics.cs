// Stand-in for the Unity engine (PhysicsModule): bodies and colliders hold their values, nothing is simulated.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, VelocityChange = 2, Acceleration = 5 }

	public struct LayerMask
	{
		int mask;

		public static implicit operator int(LayerMask m) { return m.mask; }
	}

	public class Rigidbody : Component
	{
		/// <summary>
		/// Always 1 in this stub, with no setter; Unity's mass also defaults to 1 but can be set.
		/// </summary>
		public float mass { get; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }

		// The body is where its transform is.
		public Vector3 position { get { return transform.position; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// Forces and torques are ignored here and velocity never changes, unlike Unity, which
		/// applies them in its physics step.
		/// </summary>
		public void AddForce(Vector3 force) { }
		public void AddForce(Vector3 force, ForceMode mode) { }
		public void AddTorque(Vector3 torque, ForceMode mode) { }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
	}

	public class MeshCollider : Collider { }

	public struct ContactPoint
	{
		Vector3 at;

		public Vector3 point { get { return at; } }
	}

	public class Collision
	{
		ContactPoint[] points = new ContactPoint[0];
		GameObject other;
		Rigidbody body;

		public ContactPoint[] contacts { get { return points; } }
		public GameObject gameObject { get { return other; } }
		public Rigidbody rigidbody { get { return body; } }
	}

	public struct RaycastHit
	{
		Vector3 at;
		Collider hit;

		public Vector3 point { get { return at; } }
		public Collider collider { get { return hit; } }
	}

	// No physics world: nothing is ever hit.
	public static class Physics
	{
		public static bool Raycast(Ray ray, float maxDistance, int layerMask) { return false; }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
