// Stand-in for the Unity engine's Resources: assets read from <program folder>/Resources/<path>.<any extension>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine {
	public static class Resources {
		static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		static string root { get { return Path.Combine( AppContext.BaseDirectory, "Resources" ); } }

		/// The asset at that path (no extension), or null when no file is there, as in the engine.
		public static T Load<T>( string path ) where T : Object {
			return (T)Load( path, typeof( T ) );
		}

		/// Every asset of that type in the folder and the folders below it.
		public static T[] LoadAll<T>( string path ) where T : Object {
			var found = new List<T>();
			var folder = Path.Combine( root, path );
			if( Directory.Exists( folder ) ) {
				var files = Directory.GetFiles( folder, "*", SearchOption.AllDirectories )
					.Where( f => !f.EndsWith( ".meta", StringComparison.OrdinalIgnoreCase ) )
					.OrderBy( f => f, StringComparer.Ordinal );
				foreach( var file in files ) {
					var asset = LoadFile( file, typeof( T ) );
					if( asset != null ) {
						found.Add( (T)asset );
					}
				}
			} else {
				var single = Load<T>( path );
				if( single != null ) {
					found.Add( single );
				}
			}
			return found.ToArray();
		}

		internal static Object Load( string path, Type type ) {
			var file = FindFile( path, type == typeof( TextAsset ) || typeof( ScriptableObject ).IsAssignableFrom( type ) );
			return file == null ? null : LoadFile( file, type );
		}

		static string FindFile( string path, bool preferText ) {
			var full = Path.Combine( root, path );
			var folder = Path.GetDirectoryName( full );
			var leaf = Path.GetFileName( full );
			if( !Directory.Exists( folder ) ) {
				return null;
			}
			var candidates = Directory.GetFiles( folder )
				.Where( f => !f.EndsWith( ".meta", StringComparison.OrdinalIgnoreCase )
					&& string.Equals( Path.GetFileNameWithoutExtension( f ), leaf, StringComparison.OrdinalIgnoreCase ) )
				.OrderBy( f => f, StringComparer.Ordinal )
				.ToList();
			if( preferText ) {
				var text = candidates.FirstOrDefault( f => s_TextExtensions.Contains( Path.GetExtension( f ).ToLowerInvariant() ) );
				if( text != null ) {
					return text;
				}
			}
			return candidates.FirstOrDefault();
		}

		/// One asset per file and type, kept so that loading again gives the same object.
		static Object LoadFile( string file, Type type ) {
			var key = type.FullName + "|" + file;
			Object asset;
			lock( s_Loaded ) {
				if( s_Loaded.TryGetValue( key, out asset ) && asset != null ) {
					return asset;
				}
			}
			asset = Read( file, type );
			if( asset != null ) {
				asset.name = Path.GetFileNameWithoutExtension( file );
				lock( s_Loaded ) {
					s_Loaded[ key ] = asset;
				}
			}
			return asset;
		}

		static Object Read( string file, Type type ) {
			if( type == typeof( TextAsset ) ) {
				return new TextAsset( File.ReadAllBytes( file ) );
			}
			if( typeof( ScriptableObject ).IsAssignableFrom( type ) ) {
				bool isJson = string.Equals( Path.GetExtension( file ), ".json", StringComparison.OrdinalIgnoreCase );
				return isJson && !type.IsAbstract ? ReadScriptableObject( file, type ) : null;
			}
			if( type.IsAbstract || typeof( GameObject ) == type || typeof( Component ).IsAssignableFrom( type ) ) {
				return null;
			}
			// Art (sprites, textures, sounds, …): a blank placeholder of that type.
			var constructor = type.GetConstructor( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null );
			return (Object)( constructor != null ? constructor.Invoke( null ) : RuntimeHelpers.GetUninitializedObject( type ) );
		}

		/// A data asset is a .json file holding one object: its properties go into the fields of the same name;
		/// a field holding an engine object takes the resource path of that object as a string.
		static Object ReadScriptableObject( string file, Type type ) {
			var instance = ScriptableObject.CreateWithoutMessages( type );
			var options = new JsonSerializerOptions { IncludeFields = true };
			using( var document = JsonDocument.Parse( File.ReadAllText( file ) ) ) {
				foreach( var property in document.RootElement.EnumerateObject() ) {
					var field = FindField( type, property.Name );
					if( field == null ) {
						continue;
					}
					object value;
					if( typeof( Object ).IsAssignableFrom( field.FieldType ) ) {
						value = property.Value.ValueKind == JsonValueKind.String ? Load( property.Value.GetString(), field.FieldType ) : null;
					} else {
						value = property.Value.Deserialize( field.FieldType, options );
					}
					field.SetValue( instance, value );
				}
			}
			instance.name = Path.GetFileNameWithoutExtension( file );
			ScriptableObject.SendCreated( instance );
			return instance;
		}

		static FieldInfo FindField( Type type, string name ) {
			for( var t = type; t != null && t != typeof( ScriptableObject ); t = t.BaseType ) {
				var field = t.GetField( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				if( field != null ) {
					return field;
				}
			}
			return null;
		}
	}
}
