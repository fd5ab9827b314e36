/*
 * Searches the scene's GameObjects. FindRootGameObjects collects every found GameObject that has
 * no parent, and the name lookups filter that list by exact name. FindAllComponentsWhichImplement
 * walks every GameObject's MonoBehaviours and keeps those castable to the requested type.
 * GetNameFromUniqueName strips a trailing bracketed number from a name. Every call rescans the
 * scene, so the cost grows with the object count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;

public static partial class Utils {
	public static partial class GameObject {
		/// <summary>
		/// Group 1 captures everything before a final "[digits]" and group 2 captures the digits.
		/// "Door[3]" yields "Door"; a name without that suffix fails to match and yields an empty
		/// string.
		/// </summary>
		public static string nameFormatRegEx = @"^(.*)\[([0-9]*)\]$";

		// Note - this returns the SAME NUMBER of GameObjects each time (it'll never consolidate them even
		// if they've all got the same hierarchy)
		public static UnityEngine.GameObject[] FindRootGameObjects() {
			List< UnityEngine.GameObject > rootObjs = new List< UnityEngine.GameObject >();
			// FindObjectsOfType returns only active objects, so inactive roots are not included.
			var allObjs = UnityEngine.Object.FindObjectsOfType( typeof( UnityEngine.GameObject ) );
			foreach( var obj in allObjs ) {
				var gameObj = obj as UnityEngine.GameObject;
				if( gameObj.transform.parent == null ) {
					rootObjs.Add( gameObj );
				}
			}
			return rootObjs.ToArray();
		}

		public static UnityEngine.GameObject FindRootObjectWithName( string name ) {
			var rootObjects = FindRootGameObjects();
			foreach( var rootObject in rootObjects ) {
				if( rootObject.name == name ) {
					return rootObject;
				}
			}
			return null;
		}

		public static UnityEngine.GameObject[] FindRootObjectsWithName( string name ) {
			return FindRootGameObjects().Where( gameObj => gameObj.name == name ).ToArray();
		}

		public static InterfaceType[] FindAllComponentsWhichImplement< InterfaceType >() where InterfaceType : class {
			List< InterfaceType > comps = new List< InterfaceType >();
			var allObjs = UnityEngine.Object.FindObjectsOfType( typeof( UnityEngine.GameObject ) );
			foreach( var obj in allObjs ) {
				UnityEngine.GameObject gameObj = ( UnityEngine.GameObject )obj;
				// Only MonoBehaviour components are tested, so other component types are never
				// returned.
				var gameObjComps = gameObj.GetComponents< MonoBehaviour >();
				foreach( var comp in gameObjComps ) {
					var classComp = comp as InterfaceType;
					if( classComp != null ) {
						comps.Add( classComp );
					}
				}
			}
			return comps.ToArray();
		}

		//
		// This method is designed to work with the 'uniqueName' you can get from the hiearchy view
		public static string GetNameFromUniqueName( string uniqueName ) {
			var match = Regex.Match( uniqueName, nameFormatRegEx );
			return match.Groups[ 1 ].Value;
		}
	}
}
