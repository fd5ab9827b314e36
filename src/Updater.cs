using System;
using UnityEngine;

/// <summary>
/// Calls an action every frame from a hidden object that outlives scene loads, for code that is
/// not itself a component.
/// </summary>
public class Updater : MonoBehaviour {
	Action _onUpdate;

	public static Updater CreateUpdater( string name, Action onUpdate ) {
		var updaterObject = new GameObject( name + " Updater" );
		updaterObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		DontDestroyOnLoad( updaterObject );
		var updater = updaterObject.AddComponent<Updater>();
		updater._onUpdate = onUpdate;
		return updater;
	}

	public void DestroyUpdater() {
		Destroy( gameObject );
	}

	void Update() {
		_onUpdate();
	}
}
