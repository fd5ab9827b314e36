using UnityEngine;

/// <summary>
/// Lookups on a GameObject's children, own components and parents.
/// </summary>
public static class GameObjectExtensions {
	/// <summary>
	/// The first direct child (active or not) with this name, or null.
	/// </summary>
	public static GameObject FindChildWithName( this GameObject gameObject, string name ) {
		foreach( Transform child in gameObject.transform ) {
			if( child.name == name ) {
				return child.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The first component on the object that is a T (T may be an interface), or null; null for
	/// no object (the callers ask it of a camera target that may be gone).
	/// </summary>
	public static T GetComponentWhichImplements< T >( this GameObject gameObject ) where T : class {
		if( gameObject == null ) {
			return null;
		}
		foreach( var component in gameObject.GetComponents< Component >() ) {
			var result = component as T;
			if( result != null ) {
				return result;
			}
		}
		return null;
	}

	public static T GetComponentWhichImplements< T >( this Component component ) where T : class {
		return component.gameObject.GetComponentWhichImplements< T >();
	}

	/// <summary>
	/// Like GetComponentWhichImplements, on the object itself and then on each parent in turn.
	/// </summary>
	public static T GetComponentWhichImplementsRecursiveParents< T >( this GameObject gameObject ) where T : class {
		for( var current = gameObject; current != null; current = current.GetParent() ) {
			var result = current.GetComponentWhichImplements< T >();
			if( result != null ) {
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// The T component on the object itself or on the nearest parent that has one, or null.
	/// </summary>
	public static T GetComponentRecursiveParents< T >( this GameObject gameObject ) where T : Component {
		for( var current = gameObject; current != null; current = current.GetParent() ) {
			var result = current.GetComponent< T >();
			if( result != null ) {
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// The parent's GameObject, or null at the root.
	/// </summary>
	public static GameObject GetParent( this GameObject gameObject ) {
		var parent = gameObject.transform.parent;
		return parent != null ? parent.gameObject : null;
	}
}
