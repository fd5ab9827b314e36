/*
 * Rendering helpers: named render-queue values; the current render width, height and aspect, taken
 * from the main camera's target texture when it has one and from the screen otherwise; hex colour
 * parsing; and a MaterialManager that places each created material on a hidden store object and
 * hands back a weak reference.
 */
using System;
using System.Globalization;

using UnityEngine;

using Object = UnityEngine.Object;

public static partial class Utils {
	public static partial class Render {
		//
		// The standard Unity render queue values
		public enum RenderQueueConsts {
			Background  = 1000,
			Geometry    = 2000,
			AlphaTest   = 2450,
			Transparent = 3000,
			Overlay     = 4000
		}

        public static float CurrentRenderWidth() {
            // Camera.main must exist; without a camera tagged as main, this throws
            // NullReferenceException.
            if( Camera.main.targetTexture != null ) {
                return Camera.main.targetTexture.width;
            }

            return Utils.Screen.width;
        }

        public static float CurrentRenderHeight() {
            if( Camera.main.targetTexture != null ) {
                return Camera.main.targetTexture.height;
            }

            return Utils.Screen.height;
        }

        public static float CurrentRenderAspect() {
            if( Camera.main.targetTexture != null ) {
                return ( float ) Camera.main.targetTexture.width / ( float ) Camera.main.targetTexture.height;
            }

            // The integer sizes are cast to float before dividing, so 1920 by 1080 gives about
            // 1.778 rather than 1.
            return ( float ) Utils.Screen.width / ( float ) Utils.Screen.height;
        }	

		public static Color HexToColor( string hex ) {
			// Expects at least eight hex digits in RRGGBBAA order with no leading '#'. "FF000080"
			// is red at about half alpha, and a shorter string makes Substring throw.
			var r = byte.Parse( hex.Substring( 0, 2 ), NumberStyles.HexNumber );
			var g = byte.Parse( hex.Substring( 2, 2 ), NumberStyles.HexNumber );
			var b = byte.Parse( hex.Substring( 4, 2 ), NumberStyles.HexNumber );
			var a = byte.Parse( hex.Substring( 6, 2 ), NumberStyles.HexNumber );
			return new Color32( r, g, b, a );
		}

		public static class MaterialManager {
			public static WeakReference< Material > CreateMaterial( Func< Material > matCreateMethod ) {
				var mat = matCreateMethod();
				if( mat != null ) {
					AddMatToStore( mat );
					// Callers get only a weak reference and must check Target before use. A null
					// return means the factory produced nothing.
					return new WeakReference< Material > { Target = mat };
				}
				return null;
			}

			private static void AddMatToStore( Material mat ) {
				if( _matStore == null ) {
					var matStoreGO = new UnityEngine.GameObject( "Material Store" );
					// These flags keep the store object out of the hierarchy and the inspector,
					// and out of saved scenes and builds.
					matStoreGO.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
					_matStore = matStoreGO.AddComponent< MaterialStore >();
				}
				_matStore.AddMaterial( mat );
			}

			static MaterialStore _matStore;
		}
	}
} 
