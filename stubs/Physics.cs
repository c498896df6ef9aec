// A plain stand-in for the Unity engine: physics and navigation, which need only compile for now.
namespace UnityEngine {
	public class Rigidbody : Component {
		public void MovePosition(Vector3 position) => transform.position = position;
	}

	public class Collider : Component {
		public bool isTrigger;
	}

	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1f, 1f, 1f);
	}

	public class Collision { }

	public struct RaycastHit {
		public Vector3 point;
	}

	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = default;
			return false;
		}

		internal static void Step() { }
	}
}

namespace UnityEngine.AI {
	public class NavMeshAgent : Behaviour {
		public float speed = 3.5f, remainingDistance;
		public Vector3 destination, velocity;
	}
}
