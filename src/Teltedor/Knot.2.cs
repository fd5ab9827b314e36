using UnityEngine;
using System;
using System.Collections.Generic;

namespace Teltedor
{
	/// <summary>
	/// A scope of named stitches that may itself contain knots. Its stitches come either from
	/// inline JSON or lazily from byte ranges in an indexed text asset.
	/// </summary>
	public class Knot : BaseStitch
	{
		public Dictionary<string, object> variableDeclarations;

		Dictionary<string, BaseStitch> stitches;
		Dictionary<string, ContentElement> buildingBlocks;
		string firstStitchName;

		// If this knot is indexed content, we will always contain a dictionary containing
		// stitch name strings, mapped to strings containing byte ranges that the content can be found at.
		Dictionary<string, object> indexedStitchRanges;
		TextAsset indexedContentText;
		
		public Knot (Dictionary<string, object> knotDictionary, TextAsset indexedContentText, Story story)
			: base (null, null, story)
		{
			// A root knot has no name and no parent, which is why global path lookups stop here.
			CommonInit(knotDictionary, indexedContentText);
		}
		
		public Knot (object definition, string name, Knot parent) : base (name, parent, parent.story)
		{	
			// Nested knots never use indexed content, so all of their stitches must be given
			// inline.
			CommonInit(definition as Dictionary<string, object>, null);
		}

		void CommonInit(Dictionary<string, object> knotDictionary, TextAsset indexedContentText)
		{
			this.indexedContentText = indexedContentText;
			
			// Variables
			if(knotDictionary.ContainsKey("variables"))
				variableDeclarations = knotDictionary["variables"] as Dictionary<string, object>;
			
			// Stitches
			stitches = new Dictionary<string, BaseStitch>();

			// Inline stitches take precedence; indexed ranges are used only when no inline
			// stitches are given.
			if (knotDictionary.ContainsKey ("stitches")) {
				CreateAllStitchesFromDictionary(knotDictionary["stitches"] as Dictionary<string, object>);
			} else if (knotDictionary.ContainsKey ("indexed-content")) {
				var indexedContentDict = knotDictionary ["indexed-content"] as Dictionary<string, object>;
				indexedStitchRanges = indexedContentDict ["ranges"] as Dictionary<string, object>;
			} else {
				Debug.LogError("Expected stitches or indexed-content in json!");
			}
			
			// choose first stithc
			firstStitchName = knotDictionary["initial"] as string;
			
			// Building blocks
			if(knotDictionary.ContainsKey("buildingBlocks")) {
				// Each building block gets its own sequence namespace, so its sequence ids stay
				// the same whatever order other content was created in.
				CreateBuildingBlocksFromDictionary(knotDictionary["buildingBlocks"] as Dictionary<string, object>);
			}
		}

		void CreateAllStitchesFromDictionary(Dictionary<string, object> dictionary)
		{
			foreach(var def in dictionary) {
				string key = def.Key;
				var stitchDict = def.Value as Dictionary<string, object>;
				this.stitches[key] = CreateStitch(key, stitchDict, this);
			}
		}

		void CreateBuildingBlocksFromDictionary(Dictionary<string, object> buildingBlocksDict)
		{
			this.buildingBlocks = new Dictionary<string, ContentElement>();
			foreach(var def in buildingBlocksDict) {
				string key = def.Key;
				object buildingBlockObj = def.Value;
				string sequenceNamespaceStr = "__BB:" + key;
				// BeginNamespace must run before content creation so that sequences created inside
				// the block pick up the namespace.
				SequenceContentElement.BeginNamespace(sequenceNamespaceStr);
				var content = CreateWithDefinition(buildingBlockObj);
				this.buildingBlocks[key] = content;
				SequenceContentElement.EndNamespace();
			}
		}

		public override Stitch FirstStitch {
			get {
				if(firstStitchName != null) {
					// Knots always defer first stitch to the stitch that they encase.
					var stitch = StitchNamed(firstStitchName);
					if(stitch != null) {
						// The first stitch may itself be a knot, so this recurses until it reaches
						// a plain stitch.
						return stitch.FirstStitch;
					} else {
						Debug.LogError ("Error: initial stitch " + firstStitchName + " for knot " + fullName + " not found.");
					}
				} else {
					Debug.LogError ("Error: knot '" + fullName + "' has no initial stitch");
				}
				return null;
			}
		}
		
		public BaseStitch StitchNamed(string stitchName)
		{
			BaseStitch theStitch = null;
			if (stitches.TryGetValue (stitchName, out theStitch)) {
				return theStitch;
			}
			
			// Otherwise if we're indexed, keep checking...
			string indexedContentRange = string.Empty;
			object indexedContentRangeObject = null;
			// A range is "location length" in bytes, for example "120 45" decodes the 45 bytes
			// starting at byte 120 as UTF-8 JSON.
			if(indexedStitchRanges != null && indexedStitchRanges.TryGetValue(stitchName, out indexedContentRangeObject)) {
			
				indexedContentRange = indexedContentRangeObject as string;
				string[] components = indexedContentRange.Split(' ');
				int location = System.Convert.ToInt32 (components[0]);
				int length = System.Convert.ToInt32 (components[1]);

				var utf8Encoding = new System.Text.UTF8Encoding();
				string indexedString = utf8Encoding.GetString(indexedContentText.bytes, location, length);
				var indexedContentJSONObject = Utils.JSON.ToObject(Utils.JSON.Deserialise(indexedString));
				var stitch = CreateStitch(stitchName, indexedContentJSONObject, this);
				// Parsed stitches are cached, so each range is decoded only once and later lookups
				// return the same instance.
				stitches[stitchName] = stitch;
				return stitch;
			}

			return null;
		}

		public BaseStitch StitchWithGlobalPath(string path)
		{
			// Climbs to the root knot so that global paths always resolve from the top.
			if (parent != null) {
				return parent.StitchWithGlobalPath(path);
			} else {
				return StitchWithPath(path);
			}
		}

		public BaseStitch StitchWithPath(string path)
		{
			// A global path is handed up to the parent, so it climbs to the root before being
			// resolved.
			if (parent != null && StitchPathIsGlobal(path)) {
				return parent.StitchWithPath(path);
			}

			string nextStitchName = FirstStitchPathComponent(path);
			var stitch = StitchNamed(nextStitchName);
			
			// Keep looking into child knots...
			if (stitch != null) {
				var tailStitchPath = TailStitchPath(path);
				if(tailStitchPath != null) {
					var knot = stitch as Knot;
					// When the path still has components but this stitch is not a knot, the lookup
					// falls through and returns null.
					if(knot != null) {
						return knot.StitchWithPath(tailStitchPath);
					}				
				} else {
					return stitch; // no more path to search :)
				}
			}
			return null;        
		}

		// Finds the nearest scope that contains partial path
		public BaseStitch FindStitch(string partialPath)
		{	
			var result = StitchWithPath(partialPath);
			if(result != null) {
				return result;
			} else if(parent != null) {
				// Each enclosing scope is tried in turn, so the innermost match wins.
				return parent.FindStitch(partialPath);
			}
			return null;
		}
		
		// All stitch names, excluding "initial" 
		public List<string> AllStitchNames {
			get {
				if (indexedStitchRanges != null) {
					// For indexed knots this lists every range, including stitches that have not
					// been loaded yet.
					return new List<string>(indexedStitchRanges.Keys);
				} else {
					return new List<string>(stitches.Keys);
				}
			}
		}
		
		public ContentElement BuildingBlockWithName(string buildingBlockName)
		{
			if(buildingBlocks != null) {
				// Throws for an unknown name when the knot has building blocks, but returns null
				// when it has none.
				return buildingBlocks[buildingBlockName];
			}
			return null;
		}
	}
}
