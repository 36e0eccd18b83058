// Stand-in for Unity's 2D and 3D physics: no simulation. Bodies and colliders keep the values set on
// them; collision callbacks come only from code that builds a Collision2D and calls them.
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min { get { return center - size * 0.5f; } }
		public Vector3 max { get { return center + size * 0.5f; } }
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public bool isKinematic { get; set; }
	}

	public class Collider2D : Behaviour
	{
		/// Settable here, since no shape is computed.
		public Bounds bounds { get; set; }
	}

	public class CircleCollider2D : Collider2D { }

	public class Collider : Component
	{
		/// Settable here, since no shape is computed.
		public Bounds bounds { get; set; }
	}

	public struct ContactPoint2D
	{
		public Vector2 normal { get; set; }
	}

	/// Built by code or tests: `new Collision2D { collider = c, contacts = new[] { new ContactPoint2D { normal = n } } }`.
	public class Collision2D
	{
		public Collider2D collider { get; set; }
		public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public static class Physics
	{
		/// No colliders are simulated, so nothing is ever found overlapping.
		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			return false;
		}
	}

	public static class Physics2D
	{
		/// No collisions are simulated, so there is nothing to filter.
		public static void IgnoreLayerCollision(int layer1, int layer2) { }
	}

	public struct LayerMask
	{
		// Layer 0 is every new object's; the game's own layers follow.
		static readonly string[] layers = { "Default", "Player", "Prop", "Ground" };

		public static int NameToLayer(string layerName)
		{
			return System.Array.IndexOf(layers, layerName);
		}
	}
}
