using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues rendering work to run later in the frame, after every Update, from a hidden object
/// that outlives scene loads. Tasks queued after that point run in the next frame.
/// </summary>
public class DeferredRenderTask : MonoBehaviour {
	static DeferredRenderTask _runner;
	static List<Action> _tasks = new List<Action>();

	public static void AddTask( Action task ) {
		if( _runner == null ) {
			var runnerObject = new GameObject( "Deferred Render Tasks" );
			runnerObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
			DontDestroyOnLoad( runnerObject );
			_runner = runnerObject.AddComponent<DeferredRenderTask>();
		}
		_tasks.Add( task );
	}

	void LateUpdate() {
		var tasks = _tasks;
		_tasks = new List<Action>();
		foreach( var task in tasks ) {
			task();
		}
	}
}
