/*
 * Turns game objects into JSON.NET tokens and back, then stores them as BSON bytes, JSON text or
 * user-data entries. Every save path goes through DoSaveToToken and every typed load through
 * DoLoadFromToken or DoLoadFromTokenToInstance, all sharing the one serializer built in Impl. The
 * byte and user-data forms wrap the token under a "Data" key before BSON encoding and unwrap it on
 * reading, while the string forms use the bare token, so the two formats can't be read in place of
 * each other. Types implementing ICustomSave write and read their own token through
 * CustomSaveJsonConverter, and the binder limits which named types a load can create.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using BSON = Newtonsoft.Json.Bson;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class Utils {
	public static partial class Save {
		// By deserialising using the JSON.NET object model, we stop unrecoverable errors occuring
		// when deserialising previously serialised data structures that have changed since the time
		// of serialisation (i.e. between versions)

		// Serialisable classes with custom save logic implement this
		public interface ICustomSave {
			/// <summary>
			/// saveData is passed by ref so an implementer can replace the token outright. On Save
			/// the converter hands in an empty JObject and writes whatever token it holds
			/// afterwards; on Load it holds the stored token.
			/// </summary>
			void OnSaveOrLoad( ref JToken saveData, Operation operation );
		}

		/// <summary>
		/// Copied once from Utils.UserData when this class is initialised, so later changes to the
		/// source setting are not seen here.
		/// </summary>
		public static readonly bool createDebugSaveData = Utils.UserData.autoCreateDebugSaveData;

		public static void DoSaveToUserData( string userDataLocation, object objectToSave ) {
			var saveDataToken = DoSaveToToken( objectToSave );

			var bsonData = TokenToBSON( saveDataToken );

			Utils.UserData.WriteBytes( userDataLocation, bsonData );
		}

		public static Type DoLoadFromUserData< Type >( string userDataLocation ) {
			var jsonToken = DoLoadAsRawData( userDataLocation );
			return DoLoadFromToken< Type >( jsonToken );
		}
		
		public static Type DoLoadFromUserDataToInstance< Type >( Type targetInstance, string userDataLocation ) {
			var jsonToken = DoLoadAsRawData( userDataLocation );
			DoLoadFromTokenToInstance( ref targetInstance, jsonToken );
			return targetInstance;
		}

		public static string DoLoadDescriptionFromUserData( string userDataLocation ) {
			var jsonToken = DoLoadAsRawData( userDataLocation );
			return DoLoadDescriptionFromToken( jsonToken );
		}

		/// <summary>
		/// Reads the same "Data"-wrapped BSON layout that TokenToBSON writes and returns the inner
		/// token without converting it to a type.
		/// </summary>
		public static JToken DoLoadAsRawData( string userDataLocation ) {
			var bsonBytes = Utils.UserData.ReadBytes( userDataLocation );

			using( var memoryStream = new MemoryStream( bsonBytes ) ) {
				using( var bsonReader = new BSON.BsonReader( memoryStream ) ) {
					var saveObject = JToken.ReadFrom( bsonReader );
					return saveObject[ "Data" ];
				}
			}
		}

		public static byte[] DoSave( object objectToSave ) {
			var objectSaveData = DoSaveToToken( objectToSave );
			return TokenToBSON( objectSaveData );
		}

		public static Type DoLoad< Type >( byte[] loadData ) {
			var objectSaveData = BSONToToken( loadData );			
			return DoLoadFromToken< Type >( objectSaveData );
		}
		
		/// <summary>
		/// Unwraps the "Data" key like BSONToToken, then loads in place, so an ICustomSave target
		/// keeps its identity instead of being replaced.
		/// </summary>
		public static void DoLoadToInstance< Type >( ref Type targetInstance, byte[] dataToLoad ) {
			using( var memoryStream = new MemoryStream( dataToLoad ) ) {
				using( var bsonReader = new BSON.BsonReader( memoryStream ) ) {
					var saveObject = JToken.ReadFrom( bsonReader );

					var dataToken = saveObject[ "Data" ];

					DoLoadFromTokenToInstance( ref targetInstance, dataToken );
				}
			}
		}

        public static string DoSaveToString( object objectToSave ) {
            var objectSaveData = DoSaveToToken( objectToSave );
            // JToken.ToString gives indented JSON with no "Data" wrapper, which is the only form
            // DoLoadFromString accepts.
            return objectSaveData.ToString();
        }

        public static Type DoLoadFromString< Type >( string loadData ) {
			var token  = JToken.Parse( loadData );
			return DoLoadFromToken< Type >( token );
		}

		public static void DoLoadFromStringToInstance< Type >( ref Type targetInstance, string dataToLoad ) {
			var token  = JToken.Parse( dataToLoad );
			DoLoadFromTokenToInstance( ref targetInstance, token );
		}

		// Saves or loads the value under saveKey in rootSaveData, according to 'operation'
		public static void DoSaveOrLoadFor< TargetType >( ref TargetType value, JToken rootSaveData, string saveKey, Operation operation ) {
			// The key is always rewritten: on Save with the new token, on Load with the token that
			// was read. For example, loading with key "Player" reads rootSaveData["Player"] and
			// writes that same token back.
			rootSaveData[ saveKey ] = DoSaveOperation< TargetType >( ref value, rootSaveData[ saveKey ], operation );
		}

		// Returns the value passed in, but serialised or deserialised according to the set 'operation'
		public static TargetType DoSaveOrLoadFor< TargetType >( TargetType value, JToken rootSaveData, string saveKey, Operation operation ) {
			// Same flow as the ref overload, but a loaded value reaches the caller only through
			// the return value, so it must be assigned.
			rootSaveData[ saveKey ] = DoSaveOperation( ref value, rootSaveData[ saveKey ], operation );
			return value;
		}

		// Serialise to a JSON object
		public static void DoSaveFor< TargetType >( TargetType value, JToken rootSaveData, string saveKey ) {
			DoSaveOrLoadFor( ref value, rootSaveData, saveKey, Operation.Save );
		}

		public static JToken DoSaveFor< TargetType >( TargetType value ) {
			return DoSaveToToken( value);
		}

		// Deserialise from a JSON object
		public static TargetType DoLoadFor< TargetType >( JToken rootSaveData, string saveKey ) {
			// Starting from default means a reference type is null here, so DoSaveOperation builds
			// a new object rather than loading into an existing one.
			TargetType value = default( TargetType );
			DoSaveOrLoadFor( ref value, rootSaveData, saveKey, Operation.Load );
			return value;
		}

		public static void DoLoadFor< TargetType >( ref TargetType value, JToken rootSaveData, string saveKey ) {
			DoSaveOrLoadFor( ref value, rootSaveData, saveKey, Operation.Load );
		}

		public static TargetType DoLoadFor< TargetType >( JToken token ) {
			return DoLoadFromToken< TargetType >( token );
		}

		private static JToken DoSaveToToken( object objectToSave ) {
			if( objectToSave != null ) {
				// The shared serializer applies the ICustomSave converter and writes "$type" names
				// for all objects, which DoLoadDescriptionFromToken later falls back on.
				return JToken.FromObject( objectToSave, Utils.Save.Impl.jsonSerializer );
			}
			return null;
		}				
		
		private static Type DoLoadFromToken< Type >( JToken objectToLoad ) {
			return objectToLoad.ToObject< Type >( Utils.Save.Impl.jsonSerializer );
		}

		private static byte[] TokenToBSON( JToken token ) {
			// Wrap JSON with an arbitrary object header to let us identify it as a data object in the BSON
			var bsonHeader   = new JObject();
			// The header object lets any token, including a bare value, be written as a BSON
			// document and found again under "Data" by the readers.
			bsonHeader[ "Data" ] = token;
			
			using( var memoryStream = new MemoryStream() ) {
				using( var bsonWriter = new BSON.BsonWriter( memoryStream ) ) {
					bsonHeader.WriteTo( bsonWriter );
				}

				// The writer is disposed first so its output is flushed; MemoryStream.ToArray
				// still works after the stream has been closed.
				return memoryStream.ToArray();
			}
		}

		private static JToken BSONToToken( byte[] data ) {
			using( var memoryStream = new MemoryStream( data ) ) {
				using( var bsonReader = new BSON.BsonReader( memoryStream ) ) {
					var saveObject = JToken.ReadFrom( bsonReader );
					
					// Extract data bit out of wrapping JSON
					return saveObject[ "Data" ];
				}
			}
		}

		private static void DoLoadFromTokenToInstance< Type >( ref Type targetInstance, JToken saveData ) {
			// An ICustomSave target fills itself in place and keeps its identity. Any replacement
			// token it sets through ref is discarded. Other types are replaced by a newly
			// deserialised object.
			if( targetInstance is ICustomSave ) {
				( targetInstance as ICustomSave ).OnSaveOrLoad( ref saveData, Operation.Load );
			}
			else {
				targetInstance = DoLoadFromToken< Type >( saveData );
			}
		}

		private static string DoLoadDescriptionFromToken( JToken saveData ) {
			if( saveData != null ) {
				// A "Description" child takes priority over "$type"; a token with only "$type"
				// returns the stored type name.
				var saveDataDescription = saveData.ChildAsObject< string >( "Description" );
				var saveDataType = saveData.ChildAsObject< string >( "$type" );
				if( saveDataDescription != null ) {
					return saveDataDescription;
				} else if( saveDataType != null ) {
					return saveDataType;
				}
				
				// Reached when ChildAsObject yields null for both children.
				return "No Description or type provided.";
			}

			return "No data.";
		}

		/// <summary>
		/// Save ignores saveToken and returns a fresh token, or null for a null value. Load returns
		/// saveToken unchanged so the caller's key keeps its stored data.
		/// </summary>
		private static JToken DoSaveOperation< TargetType >( ref TargetType targetInstance, JToken saveToken, Operation operation ) {
			switch( operation ) {
				case Operation.Save: {
					return DoSaveToToken( targetInstance );
				}

				case Operation.Load: {
					if( saveToken != null ) {
						// A non-null target is loaded in place; a null one has to be created from
						// the token.
						if( targetInstance != null ) {
							DoLoadFromTokenToInstance( ref targetInstance, saveToken );
						}
						else {
							targetInstance = DoLoadFromToken< TargetType >( saveToken );
						}

						return saveToken;
					}

					// Nothing saved, so reset the value
					targetInstance = default( TargetType );
					return saveToken;
				}
			}

			// Only reached for a value outside the two enum members.
			return null;
		}

		public static partial class Impl {
			/// <summary>
			/// One serializer is shared by every call; it is built once, when the static field
			/// below is initialised.
			/// </summary>
			public static JsonSerializer jsonSerializer {
				get {
					return _jsonSerializer;
				}
			}

			static JsonSerializer CreateJsonSerializer() {
				var jsonSerializerSettings = new JsonSerializerSettings();

				var converters = jsonSerializerSettings.Converters;
				converters.Add( new CustomSaveJsonConverter() );

				// This means new types take the kind of new'd class into account when saving, rather than the
				// class that declared it
				jsonSerializerSettings.TypeNameHandling = TypeNameHandling.All;
				jsonSerializerSettings.SerializationBinder = new SaveTypesBinder();

				return JsonSerializer.Create( jsonSerializerSettings );
			}

			// Saves name the types they hold. Only the game's own types, value types, strings and the
			// generic collections of these are bound, so loaded data can't have any other type created.
			public class SaveTypesBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder {
				public override Type BindToType( string assemblyName, string typeName ) {
					var type = base.BindToType( assemblyName, typeName );
					if( !IsSaveType( type ) ) {
						throw new JsonSerializationException( "Type not allowed in save data: " + type );
					}
					return type;
				}

				static bool IsSaveType( Type type ) {
					if( type.IsArray ) {
						return IsSaveType( type.GetElementType() );
					}
					// For example, List<int> passes: it is generic in System.Collections.Generic
					// and its argument int is a value type. A type whose generic argument fails
					// the check, such as Dictionary<string, object>, is rejected by the recursion
					// below.
					bool isAllowed = type.Assembly == typeof( Utils ).Assembly || type.IsValueType || type == typeof( string )
						|| ( type.IsGenericType && type.Namespace.StartsWith( "System.Collections" ) );
					// Non-generic types have no generic arguments, so All returns true and only
					// isAllowed decides.
					return isAllowed && type.GetGenericArguments().All( IsSaveType );
				}
			}

			public class CustomSaveJsonConverter : JsonConverter {
				public CustomSaveJsonConverter() {}

				public override bool CanConvert( Type objectType ) {
					// Covers interfaces, subclasses and implementing types, so any ICustomSave
					// value is saved and loaded through this converter.
					bool result = typeof( ICustomSave ).IsAssignableFrom( objectType );
					return result;
				}

				public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
					// Read saved object data
					var saveData = JToken.ReadFrom( reader );

					// Reflection is used because CreateAndRead needs objectType as a compile-time
					// type parameter for its new() constraint. MakeGenericMethod throws
					// ArgumentException if the type lacks a parameterless constructor or does not
					// implement ICustomSave.
					var method = this.GetType().GetMethod( "CreateAndRead" );
						
					var genericMethod = method.MakeGenericMethod( objectType );
					// existingValue is not used, so every read builds a new object from its
					// parameterless constructor.
					var createdObject = genericMethod.Invoke( this, new object[] { saveData } );

					return createdObject;
				}

				public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
					// The object receives an empty JObject and may fill it or swap in a different
					// token, and whatever it ends up holding is written.
					JToken saveDataToken = new JObject();

					( ( ICustomSave )value ).OnSaveOrLoad( ref saveDataToken, Operation.Save );

					saveDataToken.WriteTo( writer );
				}

				public object CreateAndRead< ObjectType >( JToken saveData ) where ObjectType: ICustomSave, new () {
					var passedObject = default( ObjectType );

					try	{
						passedObject = new ObjectType();
					}
					catch( System.MissingMethodException ) {
						throw;
					}

					// The new object reads its own fields from the token through the same method
					// it used to write them.
					passedObject.OnSaveOrLoad( ref saveData, Operation.Load );

					return passedObject;
				}
			}

			/// <summary>
			/// Built by CreateJsonSerializer when Impl is first used, so every serializer setting
			/// above must be in place by then.
			/// </summary>
			private static JsonSerializer _jsonSerializer = CreateJsonSerializer();
		}
		/// <summary>
		/// Selects the direction in DoSaveOperation and in ICustomSave.OnSaveOrLoad, letting one
		/// method both write and read the same keys.
		/// </summary>
		public enum Operation {
			Save,
			Load
		};
	}
}
