using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the materials made at run time, and destroys them along with itself.
/// </summary>
public class MaterialStore : MonoBehaviour {
	List<Material> _materials = new List<Material>();

	public void AddMaterial( Material material ) {
		_materials.Add( material );
	}

	void OnDestroy() {
		foreach( var material in _materials ) {
			Destroy( material );
		}
		_materials.Clear();
	}
}
