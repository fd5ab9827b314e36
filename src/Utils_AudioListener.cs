using System;
using UnityEngine;

public static partial class Utils {
	/// <summary>
	/// Finds the enabled AudioListener, or returns null when none in the scene is enabled.
	/// </summary>
	public static class AudioListener {
		public static UnityEngine.AudioListener GetCurrentListener() {
            var cachedListener = cachedCurrentAudioListener.Target;
			if( ( cachedListener != null ) && ( cachedListener.enabled ) ) {
				return cachedListener;
			}

			var listeners = GameObject.FindAllComponentsWhichImplement< UnityEngine.AudioListener >();
			foreach( var sceneListener in listeners) {
				if( sceneListener.enabled ) {
					cachedListener = sceneListener;
					return sceneListener;
				}
			}

			return null;
		}

		//
		// This isn't a standard action, but it sets up the cache for quick retrieval later on
		public static void SetCurrentListener( UnityEngine.AudioListener newListener ) {
			// The previous listener is disabled before the new one is enabled, so the two are
			// never both left on.
			var oldListener = GetCurrentListener();
			if( oldListener != null ) {
				oldListener.enabled = false;
			}

			cachedCurrentAudioListener = newListener;
			newListener.enabled = true;
		}

		//
		// Will be null if no AudioListener active
		static WeakReference<UnityEngine.AudioListener> cachedCurrentAudioListener = new WeakReference<UnityEngine.AudioListener>();
	}
}
