// Stand-in for the Unity engine's physics queries (Collider, SphereCollider, Rigidbody, Physics): raycasts intersect the colliders' real shapes; nothing is simulated.
using System;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;

		// A ray starting inside the collider doesn't hit it, as in the engine.
		public bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance ) {
			hitInfo = default( RaycastHit );
			float distance;
			Vector3 normal;
			if( !enabled || !gameObject.activeInHierarchy || !Intersect( ray, out distance, out normal ) || distance > maxDistance ) {
				return false;
			}
			hitInfo.point = ray.GetPoint( distance );
			hitInfo.normal = normal;
			hitInfo.distance = distance;
			hitInfo.collider = this;
			return true;
		}

		/// <summary>
		/// The base collider reports no hit, so a collider type that does not override this is
		/// never struck by a ray in this stub, unlike Unity, where every collider shape can be hit.
		/// </summary>
		internal virtual bool Intersect( Ray ray, out float distance, out Vector3 normal ) {
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}
	}

	public class SphereCollider : Collider {
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }

		Vector3 worldCenter { get { return transform.TransformPoint( center ); } }

		float worldRadius {
			get {
				Vector3 s = transform.lossyScale;
				return radius * Math.Max( Math.Abs( s.x ), Math.Max( Math.Abs( s.y ), Math.Abs( s.z ) ) );
			}
		}

		internal override bool Intersect( Ray ray, out float distance, out Vector3 normal ) {
			Vector3 c = worldCenter;
			float r = worldRadius;
			Vector3 toOrigin = ray.origin - c;
			float b = Vector3.Dot( toOrigin, ray.direction );
			float discriminant = b * b - ( toOrigin.sqrMagnitude - r * r );
			distance = -b - (float)Math.Sqrt( Math.Max( discriminant, 0f ) );
			normal = Vector3.zero;
			if( discriminant < 0f || distance < 0f ) {
				return false;
			}
			normal = ( ray.GetPoint( distance ) - c ).normalized;
			return true;
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		/// <summary>
		/// Always the transform's position here, while Unity uses the body's real centre of mass,
		/// which can lie away from the position, so GetPointVelocity can differ from Unity's for
		/// off-centre bodies.
		/// </summary>
		public Vector3 worldCenterOfMass { get { return transform.position; } }

		public Vector3 GetPointVelocity( Vector3 worldPoint ) {
			return velocity + Vector3.Cross( angularVelocity, worldPoint - worldCenterOfMass );
		}
	}

	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		static readonly bool[,] _ignored = new bool[ 32, 32 ];

		// The nearest hit among the enabled colliders of active objects on the masked layers.
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers ) {
			hitInfo = default( RaycastHit );
			bool found = false;
			foreach( Collider collider in Object.FindObjectsOfType( typeof( Collider ) ) ) {
				RaycastHit hit;
				if( ( ( 1 << collider.gameObject.layer ) & layerMask ) != 0 && collider.Raycast( ray, out hit, maxDistance ) ) {
					hitInfo = hit;
					maxDistance = hit.distance;
					found = true;
				}
			}
			return found;
		}

		public static bool GetIgnoreLayerCollision( int layer1, int layer2 ) { return _ignored[ layer1, layer2 ]; }

		public static void IgnoreLayerCollision( int layer1, int layer2, bool ignore = true ) {
			_ignored[ layer1, layer2 ] = ignore;
			_ignored[ layer2, layer1 ] = ignore;
		}
	}
}
