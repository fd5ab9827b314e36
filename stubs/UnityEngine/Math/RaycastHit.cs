// Stand-in for the Unity engine's RaycastHit (what a physics raycast struck).
namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		// Set by the physics stand-in that fills the hit.
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
