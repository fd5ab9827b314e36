// Stand-in for the Unity engine's Instantiate: clones an object tree and copies the serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	internal static class Cloning {
		static readonly Assembly s_EngineAssembly = typeof( Object ).Assembly;

		/// The whole tree is made first, then the fields are copied (references inside the tree point at
		/// the clones), and only then do the clones get Awake and OnEnable.
		internal static Object Clone( Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation ) {
			if( original == null ) {
				throw new ArgumentException( "The Object you want to instantiate is null." );
			}
			EngineLoop.BeginDefer();
			try {
				var map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
				var sourceObject = original as GameObject ?? ( original as Component )?.gameObject;
				if( sourceObject == null ) {
					return CloneAsset( original, map );
				}
				var clone = CloneTree( sourceObject, map );
				clone.m_Name = sourceObject.m_Name + "(Clone)";
				foreach( var pair in map ) {
					if( pair.Key is Component ) {
						CopyFields( pair.Key, pair.Value, pair.Key.GetType(), map, 0 );
					}
				}
				if( parent != null ) {
					clone.m_Transform.SetParent( parent, false );
				}
				if( placed ) {
					clone.m_Transform.position = position;
					clone.m_Transform.rotation = rotation;
				}
				return (Object)map[ original ];
			} finally {
				EngineLoop.EndDefer();
			}
		}

		static GameObject CloneTree( GameObject source, Dictionary<object, object> map ) {
			var clone = new GameObject( source.m_Name );
			if( source.m_Transform is RectTransform ) {
				clone.AddComponentCore( typeof( RectTransform ) );
			}
			clone.m_ActiveSelf = source.m_ActiveSelf;
			clone.m_Layer = source.m_Layer;
			clone.m_Tag = source.m_Tag;
			clone.m_HideFlags = source.m_HideFlags;
			map[ source ] = clone;
			map[ source.m_Transform ] = clone.m_Transform;
			foreach( var component in source.m_Components ) {
				if( !( component is Transform ) ) {
					map[ component ] = clone.AddComponentCore( component.GetType() );
				}
			}
			foreach( var child in source.m_Transform.m_Children ) {
				var childClone = CloneTree( child.m_GameObject, map );
				childClone.m_Transform.m_Parent = clone.m_Transform;
				clone.m_Transform.m_Children.Add( childClone.m_Transform );
			}
			return clone;
		}

		static Object CloneAsset( Object original, Dictionary<object, object> map ) {
			var type = original.GetType();
			var constructor = type.GetConstructor( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null );
			var clone = (Object)( constructor != null ? constructor.Invoke( null ) : RuntimeHelpers.GetUninitializedObject( type ) );
			map[ original ] = clone;
			CopyFields( original, clone, type, map, 0 );
			clone.m_Name = original.m_Name + "(Clone)";
			if( clone is ScriptableObject ) {
				ScriptableObject.SendCreated( (ScriptableObject)clone );
			}
			return clone;
		}

		/// The fields the engine would serialize: for the engine's own types all but [NonSerialized] ones;
		/// for script types the public or [SerializeField] ones of a type the engine can serialize.
		static void CopyFields( object source, object target, Type type, Dictionary<object, object> map, int depth ) {
			for( var t = type; t != null && t != typeof( object ); t = t.BaseType ) {
				foreach( var field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
					if( IsCopied( field ) ) {
						field.SetValue( target, CopyValue( field.GetValue( source ), map, depth ) );
					}
				}
			}
		}

		static bool IsEngineType( Type type ) { return type.Assembly == s_EngineAssembly; }

		static bool IsCopied( FieldInfo field ) {
			if( field.IsDefined( typeof( NonSerializedAttribute ), false ) ) {
				return false;
			}
			if( IsEngineType( field.DeclaringType ) ) {
				return true;
			}
			return ( field.IsPublic || field.IsDefined( typeof( SerializeField ), false ) )
				&& !field.IsInitOnly
				&& IsSerializable( field.FieldType, true );
		}

		static bool IsSerializable( Type type, bool allowCollection ) {
			if( type.IsPrimitive || type.IsEnum || type == typeof( string ) || typeof( Object ).IsAssignableFrom( type ) ) {
				return true;
			}
			if( type.IsArray ) {
				return allowCollection && type.GetArrayRank() == 1 && IsSerializable( type.GetElementType(), false );
			}
			if( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) ) {
				return allowCollection && IsSerializable( type.GetGenericArguments()[ 0 ], false );
			}
			if( IsEngineType( type ) ) {
				return true;
			}
			// A [Serializable] class or struct of the scripts' own (not the runtime's collections).
			return !type.IsAbstract && !type.IsInterface && !typeof( Delegate ).IsAssignableFrom( type )
				&& type.Assembly != typeof( object ).Assembly && type.IsDefined( typeof( SerializableAttribute ), false );
		}

		static object CopyValue( object value, Dictionary<object, object> map, int depth ) {
			// A null field of a [Serializable] class of the scripts stays null in the clone here,
			// while Unity's serializer gives the clone a new instance of that class.
			if( value == null ) {
				return null;
			}
			var type = value.GetType();
			if( value is Object ) {
				object mapped;
				return map.TryGetValue( value, out mapped ) ? mapped : value;
			}
			// Delegate values in copied fields are carried over here and moved onto the clones.
			// Unity's serializer copies no C# delegate, so there a listener added at run time does
			// not reach the clone.
			if( value is Delegate ) {
				// A listener on an object of the cloned tree calls that object's clone, also through a listener that calls it.
				Delegate result = null;
				foreach( var single in ( (Delegate)value ).GetInvocationList() ) {
					object target = single.Target is Delegate ? CopyValue( single.Target, map, depth ) : null;
					result = Delegate.Combine( result, target != null || single.Target is Object && map.TryGetValue( single.Target, out target )
						? Delegate.CreateDelegate( type, target, single.Method ) : single );
				}
				return result;
			}
			if( type.IsPrimitive || type.IsEnum || value is string ) {
				return value;
			}
			if( value is Array ) {
				var array = (Array)value;
				var copy = Array.CreateInstance( type.GetElementType(), array.Length );
				for( int i = 0; i < array.Length; ++i ) {
					copy.SetValue( CopyValue( array.GetValue( i ), map, depth ), i );
				}
				return copy;
			}
			if( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) ) {
				var list = (IList)Activator.CreateInstance( type );
				foreach( var item in (IList)value ) {
					list.Add( CopyValue( item, map, depth ) );
				}
				return list;
			}
			if( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( Dictionary<,> ) ) {
				// Only the engine's own types keep dictionaries; each copy gets its own.
				var dictionary = (IDictionary)Activator.CreateInstance( type );
				foreach( DictionaryEntry entry in (IDictionary)value ) {
					dictionary.Add( CopyValue( entry.Key, map, depth ), CopyValue( entry.Value, map, depth ) );
				}
				return dictionary;
			}
			if( IsSerializable( type, false ) && !( type.IsValueType && IsEngineType( type ) ) ) {
				// Serialized data of its own: copied field by field (the engine stops at ten levels).
				if( depth >= 10 ) {
					return null;
				}
				var copy = type.IsValueType ? Activator.CreateInstance( type ) : CreateInstance( type );
				CopyFields( value, copy, type, map, depth + 1 );
				return copy;
			}
			return value;
		}

		static object CreateInstance( Type type ) {
			var constructor = type.GetConstructor( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null );
			return constructor != null ? constructor.Invoke( null ) : RuntimeHelpers.GetUninitializedObject( type );
		}
	}
}
