using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs an action a little later, for code that has no component of its own to run a coroutine
/// on. The coroutines run on a hidden object that outlives scene loads.
/// </summary>
public class CoroutineHelper : MonoBehaviour {
	static CoroutineHelper _host;

	/// <summary>
	/// Runs the action after the given number of seconds of game time.
	/// </summary>
	public static void Delay( Action action, float seconds ) {
		host.StartCoroutine( DelayRoutine( action, seconds ) );
	}

	/// <summary>
	/// Runs the action after the given number of frames.
	/// </summary>
	public static void DelayFrame( Action action, int frameCount ) {
		host.StartCoroutine( DelayFrameRoutine( action, frameCount ) );
	}

	static CoroutineHelper host {
		get {
			if( _host == null ) {
				var hostObject = new GameObject( "Coroutine Helper" );
				hostObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
				DontDestroyOnLoad( hostObject );
				_host = hostObject.AddComponent<CoroutineHelper>();
			}
			return _host;
		}
	}

	static IEnumerator DelayRoutine( Action action, float seconds ) {
		yield return new WaitForSeconds( seconds );
		action();
	}

	static IEnumerator DelayFrameRoutine( Action action, int frameCount ) {
		for( int i = 0; i < frameCount; ++i ) {
			yield return null;
		}
		action();
	}
}
