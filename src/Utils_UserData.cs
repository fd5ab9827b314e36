/*
 * A key-value save store: string locations map to byte arrays held in memory by a lazily created
 * GameDataAccessor, and each static method creates the accessor when needed and forwards to it.
 * Typed values are stored as UTF-8 text. Each change marks the data dirty and, unless auto-flush
 * is paused, writes an AES-encrypted snapshot of the whole dictionary on a background task chained
 * after any earlier save. A backup file covers a write that does not finish, and test mode uses a
 * separate file with a ".test" suffix.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using Data = System.Collections.Generic.ICollection< byte >;
using Locations = System.Collections.Generic.ICollection< string >;

using UnityEngine;

using U3D.Threading.Tasks;

public static partial class Utils {
	public static partial class UserData {
		public static readonly bool autoCreateDebugSaveData = false;

		/// <summary>
		/// Waits for pending saves, deletes the files and reloads, leaving an empty store.
		/// </summary>
		public static void Reset() {
			CreateGameDataAccessorIfNecessary();
			_gameDataAccessor.Reset();
		}

		public static string PathCombine( string lhs, string rhs ) {
			// Adds one slash only when lhs lacks a trailing one; rhs is not checked for a leading
			// slash.
			var postFix = lhs.EndsWith( "/" ) ? string.Empty : "/";
			return lhs + postFix + rhs;
		}

		public static string[] locations {
            // Returns a snapshot of the current keys; later writes do not change the returned
            // array.
            get { CreateGameDataAccessorIfNecessary(); return _gameDataAccessor.locations; }
        }

		public static bool Exists( string location ) {
            CreateGameDataAccessorIfNecessary();
		    return _gameDataAccessor.Exists( location );
		}

		public static string[] EntriesMatching( string regex ) {
            CreateGameDataAccessorIfNecessary();
		    return _gameDataAccessor.EntriesMatching( regex );
		}

        public static string[] EntriesMatching( Regex regex ) {
            CreateGameDataAccessorIfNecessary();
		    return _gameDataAccessor.EntriesMatching( regex );
		}

        public static string[] DirectoriesInLocation( string location ) {
            CreateGameDataAccessorIfNecessary();
            return _gameDataAccessor.DirectoriesInLocation( location );
        }

        public static string[] EntriesInLocation( string location ) {
            CreateGameDataAccessorIfNecessary();
            return _gameDataAccessor.EntriesInLocation( location );
        }
        
        public static byte[] ReadBytes( string location ) {
            CreateGameDataAccessorIfNecessary();
		    return _gameDataAccessor.ReadBytes( location );
		}

		public static byte[] ReadBytes( string location, byte[] defaultValue ) {
			// Only a missing entry gives defaultValue; a stored empty array is returned as it is.
			var byte_array = ReadBytes( location );
			if( byte_array == null ) {
				byte_array = defaultValue;
			}

			return byte_array;
		}

		public static string ReadString( string location ) {
            CreateGameDataAccessorIfNecessary();
		    return _gameDataAccessor.ReadString( location );
		}

		public static string ReadString( string location, string defaultValue ) {
			var str = ReadString( location );
			if( str == null ) {
				str = defaultValue;
			}
			
			return str;
		}

		public static bool ReadBool( string location ) {
            CreateGameDataAccessorIfNecessary();
            var str = _gameDataAccessor.ReadString( location );
			if( str != null ) {
				// Unlike the overload with a default, a missing entry throws KeyNotFoundException
				// and text that does not parse throws FormatException.
				return bool.Parse( str );
			}

            throw new System.Collections.Generic.KeyNotFoundException();
		}

		public static bool ReadBool( string location, bool defaultValue ) {
            CreateGameDataAccessorIfNecessary();
            var str = _gameDataAccessor.ReadString( location );
            bool value;
			// Missing text and unparsable text both fall back to defaultValue.
			if( ( str != null ) && ( bool.TryParse( str, out value ) ) ) {
				return value;
			}
			return defaultValue;
		}

		public static int ReadInt( string location ) {
            CreateGameDataAccessorIfNecessary();
            var str = _gameDataAccessor.ReadString( location );
			if( str != null ) {
				return int.Parse( str );
			}

            throw new System.Collections.Generic.KeyNotFoundException();
		}

		public static int ReadInt( string location, int defaultValue ) {
            CreateGameDataAccessorIfNecessary();
            var str = _gameDataAccessor.ReadString( location );
            int value;
			if( ( str != null ) && ( int.TryParse( str, out value ) ) ) {
				return value;
			}
			return defaultValue;
		}

		public static float ReadFloat( string location ) {
            CreateGameDataAccessorIfNecessary();
            var str = _gameDataAccessor.ReadString( location );
			if( str != null ) {
				// float.Parse uses the current culture, as does WriteFloat's ToString, so values
				// round-trip under the same culture.
				return float.Parse( str );
			}

            throw new System.Collections.Generic.KeyNotFoundException();
		}

		public static float ReadFloat( string location, float defaultValue ) {
            CreateGameDataAccessorIfNecessary();
            var str = _gameDataAccessor.ReadString( location );
            float value;
			if( ( str != null ) && ( float.TryParse( str, out value ) ) ) {
				return value;
			}
			return defaultValue;
		}

		public static void RemoveEntry( string location ) {
            CreateGameDataAccessorIfNecessary();
            // Removal is a write of null, which drops the key.
            _gameDataAccessor.RemoveEntry( location );
		}

		public static void WriteBytes( string location, byte[] data ) {
            CreateGameDataAccessorIfNecessary();
		    _gameDataAccessor.WriteBytes( location, data );
        }

		public static void WriteString( string location, string data ) {
            CreateGameDataAccessorIfNecessary();
		    _gameDataAccessor.WriteString( location, data );
		}

		public static void WriteBool( string location, bool value ) {
            CreateGameDataAccessorIfNecessary();
		    _gameDataAccessor.WriteString( location, value.ToString() );
		}

		public static void WriteInt( string location, int value ) {
            CreateGameDataAccessorIfNecessary();
            var str = value.ToString();
            _gameDataAccessor.WriteString( location, str );
		}

		public static void WriteFloat( string location, float value ) {
            CreateGameDataAccessorIfNecessary();
            var str = value.ToString();
            _gameDataAccessor.WriteString( location, str );
		}

		public static void DisableAutoFlush() {
            CreateGameDataAccessorIfNecessary();
            // Pauses nest: each DisableAutoFlush needs a matching ResumeAutoFlush before writes
            // flush on their own again.
            _gameDataAccessor.DisableAutoFlush();
		}

		public static void ResumeAutoFlush() {
            CreateGameDataAccessorIfNecessary();
            _gameDataAccessor.ResumeAutoFlush();
		}

		public static void Flush() {
            // Flush and ShutDown do nothing before the accessor exists, rather than creating one.
            if( _gameDataAccessor != null ) {
                _gameDataAccessor.Flush();
            }
		}

        public static void ShutDown() {
            if( _gameDataAccessor != null ) {
                // Dispose flushes pending changes and waits for the save task. The next call
                // creates a fresh accessor, which rereads the file.
                _gameDataAccessor.Dispose();
                _gameDataAccessor = null;
            }
        }

        static void CreateGameDataAccessorIfNecessary() {
            if( _gameDataAccessor == null ) {
                _gameDataAccessor = new GameDataAccessor();
            }
        }

		private static string NormaliseLocation( string location ) {
			// A single leading slash is dropped, so "/a/b" and "a/b" name the same entry. Only
			// reads and writes normalise locations; Exists and the listing methods use them as
			// given.
			if( location.StartsWith("/") ) {
				location = location.Remove( 0, 1 );
			}
			return location;
		}

		private static string testModeGameDataLocationPostFix {
			get {
				var postfix = debugTestModeEnabled ? ".test" : string.Empty;
				return postfix;
			}
		}

		private static string gameDataLocation {
			get {
				// The test-mode suffix is applied on every access, so the path changes as soon as
				// the flag changes.
				var location = Path.Combine( persistentDataPath, "user.data" + testModeGameDataLocationPostFix );
				return location;
			}
		}

		public static string gameDataDebugLocation {
			get {
				// The debug JSON sits next to the save file, with ".json" appended.
				var location = gameDataLocation + ".json";
				return location;
			}
		}

		private static string gameDataBackupLocation {
			get {
				// The backup exists only while a save is in progress or after one failed to
				// finish.
				var location = gameDataLocation + ".backup";
				return location;
			}
		}

		private static string gameDataTempStoreLocation {
			get {
				// In the code shown, only DeleteSaveFile uses this path.
				var location = gameDataLocation + ".temp";
				return location;
			}
		}

		private const string _cryptoPasswordSeed = "<CRYPTO_PASSWORD_SEED>";
		private const string _cryptoSaltSeed = "<CRYPTO_SALT_SEED>";

		private static byte[] cryptoSalt {
			get {
				// A generator seeded from a fixed string gives the same 16 bytes on every call,
				// and these serve as the AES IV.
				var generator = Utils.Random.CreateRandomGenerator( _cryptoSaltSeed );
				
				var saltBytes = new byte[ 16 ];
				generator.NextBytes( saltBytes );
				return saltBytes;
			}
		}

		private static byte[] cryptoKey {
			get {
				// Supports up to 256 bit keys (i.e. 32 bytes)
				var generator = Utils.Random.CreateRandomGenerator( _cryptoPasswordSeed );
				
				// 32 bytes match the 256-bit key size set on the AES object. The same seed gives
				// the same key on every call, so files written earlier decrypt later.
				var keyBytes = new byte[ 32 ];
				generator.NextBytes( keyBytes );
				return keyBytes;
			}
		}

		public static bool debugTestModeEnabled {
			get {
				return _debugTestModeEnabled;
			}

			set {
				// Switching modes flushes and disposes the accessor, so the next access opens the
				// file for the new mode.
				if( value != debugTestModeEnabled ) {
                    if( _gameDataAccessor != null ) {
                        _gameDataAccessor.Flush();
                        _gameDataAccessor.Dispose();   // Release file handle and assure it's recreated at a file location set as per debugTestModeEnabled
                        _gameDataAccessor = null;
                    }
                    // Leaving test mode discards the test save data
                    if( debugTestModeEnabled ) {
                        // Runs while the old mode is still set, so gameDataLocation still names
                        // the test file being left.
                        GameDataAccessor.DeleteSaveFile();
                    }
					_debugTestModeEnabled = value;
				}

				// Test mode always starts from a fresh save file
				if( value && System.IO.File.Exists( gameDataLocation ) ) {
					// Runs on every set to true, even when already in test mode, so setting it
					// again wipes the test save.
					System.IO.File.Delete( gameDataLocation );
				}
			}
		}

        static GameDataAccessor _gameDataAccessor = null;
		/// <summary>
		/// Read once during static initialisation. Application.persistentDataPath is a Unity API,
		/// so UserData's first use must come from the main thread.
		/// </summary>
		private static readonly string persistentDataPath = Application.persistentDataPath;
		private static bool _debugTestModeEnabled = false;




		/// <summary>
		/// Owns the in-memory dictionary and the save files. It loads on construction, writes
		/// snapshots asynchronously on Flush, and on Dispose flushes and waits for any pending
		/// save.
		/// </summary>
		class GameDataAccessor : IDisposable {
			public GameDataAccessor() {
				ReadFromSaveFile();
			}

			~GameDataAccessor() {
				// The finalizer also flushes, so an accessor dropped without Dispose still tries
				// to save.
				Dispose();
			}

			public void Reset() {
				// Waiting first keeps a queued save from recreating the file after it is deleted.
				WaitForAsyncSave();
				DeleteSaveFile();
				ReadFromSaveFile();
			}

            public string[] locations {
                get { return _userData.Keys.ToArray(); }
            }

            public bool Exists( string location ) {
                // An exact key match with no normalisation, so a leading slash counts.
                return _userData.ContainsKey( location );
            }

            public string[] EntriesMatching( string regex ) {
                Regex regexEx = new Regex( regex );
                return EntriesMatching( regexEx );
            }

            public string[] EntriesMatching( Regex regex ) {
                var locationsRegexMatches = new System.Collections.Generic.List< string >();
                foreach( var location in _userData.Keys ) {
                    // Match is unanchored unless the pattern anchors itself, so a plain "a"
                    // matches any key that contains it.
                    if( regex.Match( location ).Success ) {
                        locationsRegexMatches.Add( location );
                    }
                }
                return locationsRegexMatches.ToArray();
            }

            public string[] DirectoriesInLocation( string location ) {
                // Appending a slash makes "Store" and "Store/" list the same children; the empty
                // string lists top-level directories.
                if( location != string.Empty &&  !location.EndsWith( "/" ) ) {
                    location = location + "/";
                }

                var directories = new System.Collections.Generic.HashSet< string >();
                // location is used as regex text, so characters such as '.' or '+' in it act as
                // pattern syntax. Group 1 is the next path segment with its slash, so the key
                // "Store/None/AchievementData" under "Store" gives "Store/None/".
                var regex = new Regex( "^" + location + "([^/]*/).*" );
                foreach( var entry in _userData.Keys ) {
                    var regexMatch = regex.Match( entry );
                    if( regexMatch.Success ) {
                        var directory = regexMatch.Groups[ 1 ].Value;
                        var directoryLocation = location + directory;
                        if( directories.Contains( directoryLocation ) == false ) {
                            directories.Add( directoryLocation );
                        }
                    }
                }

                return directories.ToArray();
            }

            public string[] EntriesInLocation( string location ) {
                if( location != string.Empty &&  !location.EndsWith( "/" ) ) {
                    location = location + "/";
                }

                // Lists entries directly inside location, with no further slash after it. Under
                // "Store/None" this includes "Store/None/AchievementData" but no deeper keys.
                return EntriesMatching( "^" + location + "[^/]+$" );
            }

            public byte[] ReadBytes( string location ) {
				location = NormaliseLocation( location );
                return _userData.GetOrDefault( location );
            }

            public string ReadString( string location ) {
                byte[] byteArr = ReadBytes( location );
                if( byteArr != null ) {
                    // Stored bytes are decoded as UTF-8, matching the encoding WriteString uses.
                    return Encoding.UTF8.GetString( byteArr );
                }

                return null;
            }

			public void RemoveEntry( string location ) {
				WriteBytes( location, null );
			}

            public void WriteBytes( string location, byte[] data ) {
				location = NormaliseLocation( location );
                var existingData = _userData.GetOrDefault( location );
                // Skips work when nothing changes: removing a missing key, or writing data equal
                // to what is stored. The byte comparison only runs for arrays of 16 bytes or
                // fewer, so longer equal arrays still mark the store dirty and trigger a save.
                if( ( data == null ) == ( existingData == null ) ) {
                    if( data == null ) {
                        return;
                    }

                    if( ( data.Length == existingData.Length ) && ( data.Length <= 16) && ( data.Cast<byte>().SequenceEqual( existingData ) ) ) {
                        return;
                    }
                }

                if( data != null ) {
                    // Stores a clone, so later changes to the caller's array do not alter the
                    // saved data.
                    _userData[ location ] = ( byte[] ) data.Clone();
                }
                else {
                    _userData.Remove( location );
                }
                _dirty = true;

                // With auto-flush active, every change saves the whole dictionary. Wrapping bulk
                // writes in DisableAutoFlush and ResumeAutoFlush saves once instead.
                ConditionalFlush();
            }

            public void WriteString( string location, string data ) {
                if( data != null ) {
                    var byteArr = Encoding.UTF8.GetBytes( data );
                    WriteBytes( location, byteArr );
                }
                else {
                    WriteBytes( location, null );
                }
            }

            public void DisableAutoFlush() {
                _writeBackPauseLevel++;
            }

            public void ResumeAutoFlush() {
                // The level never drops below zero, so an extra Resume has no effect; reaching
                // zero flushes any pending change.
                _writeBackPauseLevel = Math.Max( _writeBackPauseLevel, 1 ) - 1;
                ConditionalFlush();
            }

            public void Flush() {
                if( _dirty ) {
                    // The flag clears before the save is queued, so writes made while the save
                    // runs mark the store dirty again and are picked up by the next flush.
                    _dirty = false;
                    WriteToSaveFile();
                }
            }

			public void Dispose() {
				Dispose( true );
				// SuppressFinalize stops the finalizer from repeating this work.
				GC.SuppressFinalize( this );
			}

            public static void DeleteSaveFile() {
                // NOTE: On Windows, an open file denies delete permission.
                if( System.IO.File.Exists( gameDataLocation ) ) {
                    System.IO.File.Delete( gameDataLocation );
                }

                if( System.IO.File.Exists( gameDataBackupLocation ) ) {
                    System.IO.File.Delete( gameDataBackupLocation );
                }

                if( System.IO.File.Exists( gameDataTempStoreLocation ) ) {
                    System.IO.File.Delete( gameDataTempStoreLocation );
                }

				// Debug JSON is only cleared when automatic debug data is enabled, and that flag
				// is false.
				if( autoCreateDebugSaveData ) {
                    ClearDebugData();
                }
            }


			protected virtual void Dispose( bool disposing ) {
				// Disposing a second time does nothing.
				if( disposed ) {
					return;
                }

                ConditionalFlush();
				WaitForAsyncSave();

				disposed = true;
			}

			private void ConditionalFlush() {
                if( _writeBackPauseLevel == 0 ) {
                    Flush();
                }
            }
            
            private bool CheckLocation( string location ) {
                if( location.StartsWith( "/" ) ) {
                    return false;
                }

                // find entries nested below location
                var matches = EntriesMatching( "^" + location + "/.+" );
                if( matches != null && matches.Length > 0 ) {
                    return false;
                }

                // find entries that are parents of location
                var dirName = Path.GetDirectoryName( location );
                while( !string.IsNullOrEmpty( dirName ) ) {
                    if( Exists( dirName ) ) {
                        return false;
                    }
                    dirName = Path.GetDirectoryName( dirName );
                }
                
                var invalidChars = @"\*[]:;|=,";
                if( location.IndexOfAny( invalidChars.ToCharArray() ) != -1 ) {
                    return false;
                }
                
                return true;
            }

			private void ReadFromSaveFile() {
				_userData = new System.Collections.Generic.Dictionary< string, byte[] >();
				try {
					// A leftover backup means the last write did not finish, so the backup
					// replaces the main file before reading.
					if( System.IO.File.Exists( gameDataBackupLocation ) ) {
						if( System.IO.File.Exists( gameDataLocation ) ) {
							System.IO.File.Delete( gameDataLocation );
						}
						System.IO.File.Move( gameDataBackupLocation, gameDataLocation );
					}

					// Inside the encryption the layout is an entry count, then for each entry its
					// name as a length-prefixed string, a byte count, and the bytes.
					using( var readStream = CreateEncryptedFileStream( gameDataLocation, CryptoStreamMode.Read ) ) {
						if( readStream != null ) {
							using( var reader = new BinaryReader( readStream ) )
							{
								var variableCount = reader.ReadInt32();
								for( int i = 0; i < variableCount; i++ ) {
									var variableName = reader.ReadString();
									var dataCount = reader.ReadInt32();
									var dataBuffer = reader.ReadBytes( dataCount );
									_userData[ variableName ] = dataBuffer;
								}
							}
						}
					}
				}
				catch( System.Exception ) {
					// Any read or decryption failure discards everything loaded so far and starts
					// empty, rather than failing construction.
					_userData.Clear();
				}
			}

			private void WriteToSaveFile() {
				Action< System.Collections.Generic.IDictionary< string, byte[] > > saveAction =
				( userData ) => {
					try {
						// Keep a backup of the existing file while the new one is written
						if( System.IO.File.Exists( gameDataLocation ) && !System.IO.File.Exists( gameDataBackupLocation ) ) {
							System.IO.File.Delete( gameDataBackupLocation );
							// The current file becomes the backup before writing. An existing
							// backup is kept instead, because it is the last complete copy.
							System.IO.File.Move( gameDataLocation, gameDataBackupLocation );
						}

						// File.Create truncates, so the main file is rewritten in full on every
						// save.
						using( var writeStream = CreateEncryptedFileStream( gameDataLocation, CryptoStreamMode.Write ) ) {
							using( var writer = new BinaryWriter( writeStream ) ) {
								ClearDebugData();

								// Writes the count first, in the layout that ReadFromSaveFile
								// expects.
								writer.Write( ( int ) userData.Keys.Count );
								foreach( var item in userData ) {
									var variableName = item.Key;
									var itemValue = item.Value;
									writer.Write( variableName );
									writer.Write( itemValue.Length );
									writer.Write( itemValue );
								}
							}
						}

						if( Utils.UserData.autoCreateDebugSaveData ) {
							CreateDebugSaveData();
						}

						// Removing the backup marks the save as complete; a failure before this
						// point leaves the backup for the next load to restore.
						if( System.IO.File.Exists( gameDataBackupLocation ) ) {
							System.IO.File.Delete( gameDataBackupLocation );
						}
					}
					catch( System.Exception ) {
						// Restore the backup
						if( System.IO.File.Exists( gameDataBackupLocation ) ) {
							if( System.IO.File.Exists( gameDataLocation ) ) {
								System.IO.File.Delete( gameDataLocation );
							}
							System.IO.File.Move( gameDataBackupLocation, gameDataLocation );
						}

						// The exception is rethrown after restoring the backup, so the failure
						// surfaces in the save task.
						throw;
					}
				};

				// Assure save invocation order by chaining save tasks on multiple successive calls to Flush
				var userDataCopy = new System.Collections.Generic.Dictionary<string, byte[]>( this._userData );
				if( _asyncSaveTask == null ) {
					// The first save starts a task, and later saves chain as continuations, so
					// saves reach the disk in call order.
					_asyncSaveTask = Task.Run( () => {
						saveAction( userDataCopy );
					});
				}
				else {
					_asyncSaveTask = _asyncSaveTask.ContinueWith( ( U3D.Threading.Tasks.Task task ) => {
						saveAction( userDataCopy );
					} );
				}
			}

			private void WaitForAsyncSave() {
				// Waits only while a save is still running; a finished task is kept as the head of
				// the next chain.
				if( _asyncSaveTask != null && _asyncSaveTask.IsCompleted == false ) {
					_asyncSaveTask.Wait();
					_asyncSaveTask = null;
				}
			}

			private static void ClearDebugData() {
				if( Utils.UserData.autoCreateDebugSaveData ) {
					if( System.IO.File.Exists( gameDataDebugLocation ) ) {
						System.IO.File.Delete( gameDataDebugLocation );
					}
				}
			}

			public void CreateDebugSaveData() {
			}

			/// <summary>
			/// Returns null when reading a missing file, which ReadFromSaveFile treats as empty
			/// data.
			/// </summary>
			private System.IO.Stream CreateEncryptedFileStream( string fileLocation, CryptoStreamMode streamMode ) {
				FileStream fileStream = null;
				if( streamMode == CryptoStreamMode.Read ) {
					// This has to be treated as special case because opening a non-existent file for read errs out
					if( System.IO.File.Exists( fileLocation ) ) { 
						fileStream = System.IO.File.OpenRead( fileLocation );
					}
				}
				else {
					fileStream = System.IO.File.Create( fileLocation );
				}
				
				if( fileStream != null ) {
					// AES-256 in CBC mode with PKCS7 padding, with the key and IV taken from the
					// fixed-seed generators, so every save uses the same key and IV.
					var aes = System.Security.Cryptography.Aes.Create();

					aes.KeySize = 256;
					aes.Key = cryptoKey;
					aes.Padding = PaddingMode.PKCS7;
					aes.Mode = CipherMode.CBC;
					aes.BlockSize = 128;
					aes.IV = cryptoSalt;
					
					System.Security.Cryptography.ICryptoTransform cryptoTransform;
					if( streamMode == CryptoStreamMode.Read ) {
						cryptoTransform = aes.CreateDecryptor();
					}
					else {
						cryptoTransform = aes.CreateEncryptor();
					}
					
					// Disposing the crypto stream writes the final padded block and closes the
					// file stream beneath it.
					var cryptoStream = new CryptoStream( fileStream, cryptoTransform, streamMode );
					return cryptoStream;
				}

				return null;
			}

			private System.Collections.Generic.IDictionary< string, byte[] > _userData;
			private bool _dirty;

			private Task _asyncSaveTask;

            /// <summary>
            /// The nesting depth of DisableAutoFlush calls; auto-flush only runs at zero.
            /// </summary>
            private uint _writeBackPauseLevel;
			bool disposed;
		}
	}
}
