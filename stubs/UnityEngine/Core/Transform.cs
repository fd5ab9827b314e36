// Stand-in for the Unity engine's Transform (the hierarchy and local/world position, rotation and scale).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Has no eulerAngles, localEulerAngles, localToWorldMatrix, worldToLocalMatrix, Find or
	/// InverseTransformDirection, all of which Unity's Transform offers.
	/// </summary>
	public class Transform : Component, IEnumerable {
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();

		// RectTransform keeps its position as an anchored position and works the local one out from it.
		internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
		internal virtual void SetLocalPosition( Vector3 value ) { m_LocalPosition = value; }

		public Vector3 localPosition {
			get { return GetLocalPosition(); }
			set { SetLocalPosition( value ); }
		}

		public Quaternion localRotation {
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 localScale {
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 position {
			get { return (object)m_Parent == null ? localPosition : m_Parent.TransformPoint( localPosition ); }
			set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint( value ); }
		}

		public Quaternion rotation {
			get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse( m_Parent.rotation ) * value; }
		}

		/// <summary>
		/// Multiplies the local scales of the chain axis by axis and ignores rotation. Unity
		/// derives lossyScale from the world rotation-and-scale matrix, so the two results differ
		/// once a parent with uneven scale is rotated relative to its child.
		/// </summary>
		public Vector3 lossyScale {
			get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale( m_Parent.lossyScale, m_LocalScale ); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint( Vector3 position ) {
			var inParent = localPosition + m_LocalRotation * Vector3.Scale( m_LocalScale, position );
			return (object)m_Parent == null ? inParent : m_Parent.TransformPoint( inParent );
		}

		public Vector3 InverseTransformPoint( Vector3 position ) {
			var inParent = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint( position );
			var unscaled = Quaternion.Inverse( m_LocalRotation ) * ( inParent - localPosition );
			return new Vector3( Divide( unscaled.x, m_LocalScale.x ), Divide( unscaled.y, m_LocalScale.y ), Divide( unscaled.z, m_LocalScale.z ) );
		}

		static float Divide( float value, float scale ) { return scale == 0f ? 0f : value / scale; }

		public Vector3 TransformDirection( Vector3 direction ) { return rotation * direction; }

		/// Moves along the object's own axes (Space.Self).
		public void Translate( Vector3 translation ) {
			position += TransformDirection( translation );
		}

		/// Turns about an axis given in the object's own space (Space.Self).
		public void Rotate( Vector3 axis, float angle ) {
			m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis( angle, axis );
		}

		public void LookAt( Vector3 worldPosition, Vector3 worldUp ) {
			var direction = worldPosition - position;
			if( direction.sqrMagnitude > 0f ) {
				rotation = Quaternion.LookRotation( direction, worldUp );
			}
		}

		public Transform parent {
			get { return m_Parent; }
			set { SetParent( value, true ); }
		}

		public Transform root {
			get {
				var t = this;
				while( (object)t.m_Parent != null ) {
					t = t.m_Parent;
				}
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild( int index ) {
			if( index < 0 || index >= m_Children.Count ) {
				throw new UnityException( "Transform child out of bounds" );
			}
			return m_Children[ index ];
		}

		public void SetParent( Transform parent ) {
			SetParent( parent, true );
		}

		public void SetParent( Transform parent, bool worldPositionStays ) {
			if( (object)parent == m_Parent ) {
				return;
			}
			for( var t = parent; (object)t != null; t = t.m_Parent ) {
				if( (object)t == this ) {
					Debug.LogError( "Setting the parent of a transform which resides in itself or its children is not allowed." );
					return;
				}
			}
			var worldPosition = position;
			var worldRotation = rotation;
			var worldScale = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			var oldParent = m_Parent;
			if( (object)oldParent != null ) {
				oldParent.m_Children.Remove( this );
			}
			m_Parent = parent;
			if( (object)parent != null ) {
				parent.m_Children.Add( this );
			} else {
				// A new root keeps the scene it was in and comes last among the roots.
				m_GameObject.m_Scene = oldParent.m_GameObject.sceneData;
				EngineLoop.gameObjects.Remove( m_GameObject );
				EngineLoop.gameObjects.Add( m_GameObject );
			}
			if( worldPositionStays ) {
				rotation = worldRotation;
				var parentScale = (object)parent == null ? Vector3.one : parent.lossyScale;
				m_LocalScale = new Vector3( Divide( worldScale.x, parentScale.x ), Divide( worldScale.y, parentScale.y ), Divide( worldScale.z, parentScale.z ) );
				position = worldPosition;
			}
			if( (object)oldParent != null ) {
				EngineLoop.SendChildrenChanged( oldParent );
			}
			if( (object)parent != null ) {
				EngineLoop.SendChildrenChanged( parent );
			}
			if( wasActive != m_GameObject.activeInHierarchy ) {
				EngineLoop.SyncTree( m_GameObject );
			}
		}

		public int GetSiblingIndex() {
			if( (object)m_Parent != null ) {
				return m_Parent.m_Children.IndexOf( this );
			}
			int index = 0;
			foreach( var go in EngineLoop.gameObjects ) {
				if( go == m_GameObject ) {
					return index;
				}
				if( (object)go.m_Transform.m_Parent == null && go.sceneData == m_GameObject.sceneData ) {
					++index;
				}
			}
			return index;
		}

		public void SetSiblingIndex( int index ) {
			if( (object)m_Parent != null ) {
				var siblings = m_Parent.m_Children;
				siblings.Remove( this );
				siblings.Insert( Math.Max( 0, Math.Min( index, siblings.Count ) ), this );
				EngineLoop.SendChildrenChanged( m_Parent );
				return;
			}
			// A root object: its place among the roots of its scene.
			var all = EngineLoop.gameObjects;
			all.Remove( m_GameObject );
			int position = all.Count, rootsSeen = 0;
			for( int i = 0; i < all.Count; ++i ) {
				if( (object)all[ i ].m_Transform.m_Parent == null && all[ i ].sceneData == m_GameObject.sceneData ) {
					if( rootsSeen == index ) {
						position = i;
						break;
					}
					++rootsSeen;
				}
			}
			all.Insert( position, m_GameObject );
		}

		public void SetAsLastSibling() {
			SetSiblingIndex( int.MaxValue );
		}

		public IEnumerator GetEnumerator() {
			for( int i = 0; i < m_Children.Count; ++i ) {
				yield return m_Children[ i ];
			}
		}

		internal Transform FindChildNamed( string childName ) {
			foreach( var child in m_Children ) {
				if( child.m_GameObject.m_Name == childName ) {
					return child;
				}
			}
			return null;
		}

		/// AddComponent<RectTransform> on an object with a plain Transform: the RectTransform takes its place.
		internal static RectTransform ReplaceWithRectTransform( Transform old ) {
			var go = old.m_GameObject;
			var rect = new RectTransform();
			rect.m_GameObject = go;
			rect.m_LocalRotation = old.m_LocalRotation;
			rect.m_LocalScale = old.m_LocalScale;
			rect.m_Parent = old.m_Parent;
			rect.m_Children = old.m_Children;
			foreach( var child in rect.m_Children ) {
				child.m_Parent = rect;
			}
			if( (object)old.m_Parent != null ) {
				var siblings = old.m_Parent.m_Children;
				siblings[ siblings.IndexOf( old ) ] = rect;
			}
			go.m_Components[ go.m_Components.IndexOf( old ) ] = rect;
			go.m_Transform = rect;
			rect.localPosition = old.m_LocalPosition;
			old.m_Destroyed = true;
			old.m_Children = new List<Transform>();
			EngineLoop.ComponentAdded( rect );
			return rect;
		}
	}
}
