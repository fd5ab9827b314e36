/*
 * Reads the physics layer collision matrix into LayerMasks. For one layer, every layer it does not
 * ignore gets its bit set. For a mask, the per-layer results are ORed together, visiting the
 * input's set bits from lowest to highest with Utils.BitScan. GetVelocityAtPoint reads the point
 * velocity from the collider's Rigidbody, or returns zero when there is none.
 */
using UnityEngine;

public static partial class Utils {
	public static partial class Physics {
		public static UnityEngine.LayerMask GetLayersWhichCollideWithLayer( int layerIndex ) {
			int layersBitMask = 0;

			for( int i = 0; i < 32; i++ ) {
				var ignoring = UnityEngine.Physics.GetIgnoreLayerCollision( layerIndex, i );
				if( ignoring == false ) {
					// 1 << 31 sets the sign bit, so a mask that includes layer 31 has a negative
					// value.
					var layerBit = 1 << i;
					layersBitMask |= layerBit;
				}
			}

			return new LayerMask { value = layersBitMask };
		}

		public static UnityEngine.LayerMask GetLayersWhichCollideWithLayers( UnityEngine.LayerMask inputLayers ) {
			var allOutputLayers = 0;
			int remainingLayers = inputLayers.value;
			while( remainingLayers != 0 ) {
				var bitScanResult = Utils.BitScan( remainingLayers );

				var currLayersResult = Utils.Physics.GetLayersWhichCollideWithLayer( bitScanResult );

				allOutputLayers |= currLayersResult.value;
				var currBitMask = 1 << bitScanResult;
				// Clearing the bit just handled makes the loop end. BitScan throws on a zero mask,
				// which the while test prevents.
				remainingLayers &= ~currBitMask;
			}

			return new LayerMask { value = allOutputLayers };
		}

		public static UnityEngine.Vector3 GetVelocityAtPoint( UnityEngine.Collider collider, UnityEngine.Vector3 point ) {
			var rigidbody = collider.GetComponent< UnityEngine.Rigidbody >();
			if( rigidbody != null ) {
				// GetPointVelocity includes angular velocity, so on a spinning body points farther
				// from the centre of mass move faster.
				return rigidbody.GetPointVelocity( point );
			}
			return UnityEngine.Vector3.zero;
		}
	}
}
