/*
 * Builds a story's tree of knots and stitches from parsed JSON objects and turns content
 * definitions into elements that can be evaluated. BaseStitch gives each node a colon-separated
 * full name and the path helpers. A Knot holds its child stitches, built either at once or on
 * first lookup from byte ranges of an indexed text asset. It resolves paths by walking down from
 * itself or up through its parents. ContentElement.CreateWithDefinition picks an element type from
 * a definition's shape and keys. Each element's EvaluateInChunk writes text or options into a
 * StoryChunk, or moves the chunk to another stitch on a divert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Teltedor
{
	/// <summary>
	/// Base of every node in the story tree; FirstStitch is the entry point that a divert moves the
	/// chunk to.
	/// </summary>
	public abstract class BaseStitch
	{
		public string shortName;
		public string fullName;
		public Knot parent;
		public Story story;


		public abstract Stitch FirstStitch { get; }

		/// <summary>
		/// Create a stitch, setting its name, parent and story.
		/// </summary>
		/// <param name="name">The name of the stitch if it has one.</param>
		/// <param name="parent">The parent knot if this stitch has one.</param>
		/// <param name="story">Story.</param>
		public BaseStitch (string name, Knot parent, Story story)
		{
			this.shortName = name;
			this.parent = parent;
			this.story = story;

			// A node without a short name gets a null fullName. Otherwise the name is prefixed by
			// the parent's full name, so parent ':intro' and name 'start' give ':intro:start'.
			// With no named parent the prefix is a lone colon, giving ':start'.
			if (name != null) {
				if (this.parent != null && this.parent.fullName != null) {
					this.fullName = PathWithHeadAndTail (parent.fullName, name);
				} else {
					this.fullName = GlobalStitchPath (name);
				}
			} else {
				this.fullName = null;
			}
		}

		public static string PathWithHeadAndTail (string head, string tail)
		{
			return head + ":" + tail;
		}

		public static string GlobalStitchPath (string name)
		{
			return ":" + name;
		}

		public bool StitchPathIsGlobal (string path)
		{
			// The path must be non-empty, since index 0 is read directly.
			return path [0] == ':';
		}
		
		public List<string> StitchPathComponents (string path)
		{
			// Empty pieces from leading or doubled colons are dropped, so ':intro::start' yields
			// ['intro','start'].
			List<string> paths = new List<string> (path.Split (':'));
			paths.RemoveAll (String.IsNullOrEmpty); 
			return paths;
		}
		
		public string FirstStitchPathComponent (string path)
		{
			List<string> paths = this.StitchPathComponents (path);
			// The path needs at least one non-empty component, or the indexing throws.
			return paths [0];
		}
		
		public string TailStitchPath (string path)
		{
			List<string> paths = this.StitchPathComponents (path);
			// Rejoins everything after the first component without a leading colon, so
			// ':intro:start:a' gives 'start:a'. A single component returns null, which callers
			// read as the end of the path.
			if (paths.Count > 1) {
				return string.Join (":", paths.GetRange (1, paths.Count - 1).ToArray ());
			}

			return null;
		}







		/// <summary>
		/// Chooses the node type from the definition's shape: a list becomes a Stitch, a dictionary
		/// with an 'initial' key becomes a nested Knot, and any other dictionary becomes a Stitch.
		/// </summary>
		public static BaseStitch CreateStitch (string name, object definition, Knot parent)
		{
			if (parent == null || parent.story == null) {
				UnityEngine.Debug.LogError("Should not be creating a stitch without a parent this way");
			}

			if (definition is List<object>) {
				return new Stitch (definition, name, parent);
			}
			
			Dictionary<string, object> dict = definition as Dictionary<string, object>;
			if (dict == null) {
				UnityEngine.Debug.LogError("Stitch definition is neither Array nor Dictionary?");
			}
			
			if (dict.ContainsKey ("initial")) {
				return new Knot (dict, name, parent);
			}

			return new Stitch (dict, name, parent);
		}
	}


	public abstract class ContentElement
	{
		protected ContentElement ()
		{
		}
		
		/// <summary>
		/// Checks run in a fixed order and the first match wins, so a dictionary holding both
		/// 'option' and 'divert' becomes an option, and 'sequence' wins over 'cycle'. Anything
		/// unrecognised returns null, including a 'doFuncs' value that is not a list, and the
		/// caller reports it.
		/// </summary>
		public static ContentElement CreateWithDefinition (object def)
		{
			if (def is List<object>) {
				return new ArrayContentElement (def as List<object>);
			}
			
			if (def is Dictionary<string, object>) {
				Dictionary<string, object> defDict = def as Dictionary<string, object>;
				
				if (defDict.ContainsKey ("option")) {
					return new OptionContentElement (defDict);
				}
				
				if (defDict.ContainsKey ("divert")) {
					return new DivertContentElement (defDict);
				}
				
				if (LogicFunction.DictionaryContainsFunction (defDict)) {
					return new FunctionContentElement (defDict);
				}
				
				if (defDict.ContainsKey ("buildingBlockValue")) {
					return new BuildingBlockValueContentElement (defDict);
				}
				
				if (defDict.ContainsKey ("return")) {
					return new ReturnContentElement (defDict);
				}
				
				if (defDict.ContainsKey ("condition")) {
					return new ConditionContentElement (defDict);
				}
				
				if (defDict.ContainsKey ("sequence")) {
					List<object> seqDef = defDict ["sequence"] as List<object>;
					return new SequenceContentElement (seqDef, SequenceContentElement.Type.Sequence);
				}
				else if (defDict.ContainsKey ("cycle")) {
					List<object> cycleDef = defDict ["cycle"] as List<object>;
					return new SequenceContentElement (cycleDef, SequenceContentElement.Type.Cycle);
				}
				
				if (defDict.ContainsKey ("action")) {
					return new ActionContentElement (defDict);
				}
				
				if (defDict.ContainsKey ("doFuncs")) {
					List<object> funcArrayDef = defDict ["doFuncs"] as List<object>;
					
					if (funcArrayDef != null) {
						return new FunctionArrayContentElement (funcArrayDef);
					}
				} else if (defDict.ContainsKey ("storyCustomContentClass")) {
					return new CustomContentElement(defDict);
				}
			}

			else if (def is string || LogicValue.ObjectIsNumber(def)) {
				return new LiteralValueContentElement(def);
			}


			return null;
		}



		public abstract void EvaluateInChunk (StoryChunk chunk);
	}




	public class LiteralValueContentElement :
		ContentElement
	{
		private LogicLiteralValue literalValue;

		public LiteralValueContentElement (object def)
		{
			literalValue = new LogicLiteralValue(def);
		}

		public override void EvaluateInChunk (StoryChunk chunk)
		{
			chunk.AppendString(literalValue.EvaluateAsStringInContext(chunk.logicContext));
		}
	}




	public class ArrayContentElement :
		ContentElement
	{
		public List<object> contentList;
		
		public ArrayContentElement (List<object> def)
		{
			this.contentList = new List<object>();

			foreach (object item in def) {
				// Unsupported items are left out of contentList; the error is logged unless the
				// item is a dictionary marked debugOnlyOption.
				ContentElement newContent = CreateWithDefinition(item);
				if (newContent != null) {
					this.contentList.Add(newContent);
				} else {
					bool errorIsOkay = false;

					if(item is Dictionary<string, object>) {
						Dictionary<string, object> itemDict = item as Dictionary<string, object>;
						if(itemDict.ContainsKey("debugOnlyOption")) {
							errorIsOkay = true;
						}
					}

					if(!errorIsOkay) {
						UnityEngine.Debug.LogError("Error: Unsupported content: " + item.ToString ());
					}
				}
			}
		}
		
		public override void EvaluateInChunk (StoryChunk chunk)
		{
			foreach (ContentElement content in this.contentList) {
				content.EvaluateInChunk(chunk);

				// Stops at the first element that diverted, so content after a divert is not
				// evaluated in this chunk.
				if(chunk.ShouldBreakForDivert) {
					return;
				}
			}
		}
	}



	
	public class OptionContentElement :
		ContentElement
	{
		public string title;
		public string linkPath; // Where to divert to if this option is chosen
		public Dictionary<string, object> userInfo;
		public LogicFunction condition; // If set, the option is only included when this evaluates to true
		
		public OptionContentElement (IDictionary<string, object> def)
		{
			// Every key other than option and linkPath, including condition, is copied into
			// userInfo. userInfo stays null when there are no such keys.
			foreach (KeyValuePair<string, object> kvp in def) {
				if (kvp.Key == "option") {
					title = kvp.Value as string;
					
				} else if (kvp.Key == "linkPath") {
					linkPath = kvp.Value as string;
					
				} else {
					if (userInfo == null) {
						userInfo = new Dictionary<string, object> ();
					}
					userInfo.Add (kvp.Key, kvp.Value);
				}
			}
			
			object conditionDef = null;
			if (def.TryGetValue ("condition", out conditionDef)) {
				// A condition that is not a dictionary is ignored, and the option is then always
				// included.
				if (conditionDef is Dictionary<string, object>) {
					condition = LogicFunction.CreateFunctionWithDefinition (conditionDef as Dictionary<string, object>);
				}
			}
		}
		
		public override void EvaluateInChunk (StoryChunk chunk)
		{
			bool shouldInclude = true;
			if (condition != null) {
				shouldInclude = condition.EvaluateAsBoolInContext (chunk.logicContext);
			}
			
			if (shouldInclude) {
				StoryOption str = new StoryOption (title, linkPath);
				// Each appended option shares this element's userInfo dictionary rather than a
				// copy.
				str.userInfo = userInfo;
				chunk.AppendOption (str);
			}
		}
	}





	public class DivertContentElement :
		ContentElement
	{
		string destinationPath;
		
		public DivertContentElement (IDictionary<string, object> def)
		{
			this.destinationPath = def ["divert"] as string;
		}
		
		public override void EvaluateInChunk (StoryChunk chunk)
		{
			// The chunk resolves the path. On success the break flag stops the enclosing array and
			// the chunk moves to the destination's first stitch. A missing target clears the
			// chunk's stitch without setting the flag.
			BaseStitch destinationStitch = chunk.FindStitch (destinationPath);
			if (destinationStitch != null) {
				chunk.ShouldBreakForDivert = true;
				chunk.SetStitch(destinationStitch.FirstStitch);
			} else {
				chunk.SetStitch(null);
				UnityEngine.Debug.LogError("Divert stitch not found: " + destinationPath);
			}
		}
	}

	/// <summary>
	/// A stitch that owns named child stitches and building blocks; only the root constructor can
	/// supply indexed content.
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
			CommonInit(knotDictionary, indexedContentText);
		}
		
		/// <summary>
		/// A nested knot takes its story from the parent, so parent must not be null here.
		/// </summary>
		public Knot (object definition, string name, Knot parent) : base (name, parent, parent.story)
		{	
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

			// Either every stitch is built now, or, for indexed content, only the byte ranges are
			// kept and StitchNamed builds each stitch on first lookup.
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
				// Building blocks are optional; when they are absent, buildingBlocks stays null.
				CreateBuildingBlocksFromDictionary(knotDictionary["buildingBlocks"] as Dictionary<string, object>);
			}
		}

		void CreateAllStitchesFromDictionary(Dictionary<string, object> dictionary)
		{
			foreach(var def in dictionary) {
				string key = def.Key;
				var stitchDict = def.Value as Dictionary<string, object>;
				// Each child is created with this knot as parent, so its full name extends this
				// knot's.
				this.stitches[key] = CreateStitch(key, stitchDict, this);
			}
		}

		void CreateBuildingBlocksFromDictionary(Dictionary<string, object> buildingBlocksDict)
		{
			this.buildingBlocks = new Dictionary<string, ContentElement>();
			foreach(var def in buildingBlocksDict) {
				string key = def.Key;
				object buildingBlockObj = def.Value;
				// Each block is built inside its own sequence namespace, so block 'greeting' uses
				// '__BB:greeting'. BeginNamespace and EndNamespace must stay paired around the
				// creation.
				string sequenceNamespaceStr = "__BB:" + key;
				SequenceContentElement.BeginNamespace(sequenceNamespaceStr);
				var content = ContentElement.CreateWithDefinition(buildingBlockObj);
				this.buildingBlocks[key] = content;
				SequenceContentElement.EndNamespace();
			}
		}

		public override Stitch FirstStitch {
			get {
				// Recursing into the initial child's FirstStitch lets nested knots descend until a
				// non-knot stitch is reached. A missing or unnamed initial stitch logs an error
				// and yields null.
				if(firstStitchName != null) {
					// Knots always defer first stitch to the stitch that they encase.
					var stitch = StitchNamed(firstStitchName);
					if(stitch != null) {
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
			// Stitches already built, including ones loaded from the index earlier, come straight
			// from the dictionary.
			if (stitches.TryGetValue (stitchName, out theStitch)) {
				return theStitch;
			}
			
			// Otherwise if we're indexed, keep checking...
			string indexedContentRange = string.Empty;
			object indexedContentRangeObject = null;
			if(indexedStitchRanges != null && indexedStitchRanges.TryGetValue(stitchName, out indexedContentRangeObject)) {
			
				indexedContentRange = indexedContentRangeObject as string;
				// The range string holds a start and a length in bytes, separated by a space. For
				// example, '120 45' decodes 45 bytes starting at byte 120 of the asset as UTF-8
				// JSON.
				string[] components = indexedContentRange.Split(' ');
				int location = System.Convert.ToInt32 (components[0]);
				int length = System.Convert.ToInt32 (components[1]);

				var utf8Encoding = new System.Text.UTF8Encoding();
				string indexedString = utf8Encoding.GetString(indexedContentText.bytes, location, length);
				var indexedContentJSONObject = Utils.JSON.ToObject(Utils.JSON.Deserialise(indexedString));
				var stitch = CreateStitch(stitchName, indexedContentJSONObject, this);
				// Caching the new stitch means each indexed stitch is parsed at most once.
				stitches[stitchName] = stitch;
				return stitch;
			}

			return null;
		}

		public BaseStitch StitchWithGlobalPath(string path)
		{
			// Walks up to the root knot so the path is resolved from the top of the tree.
			if (parent != null) {
				return parent.StitchWithGlobalPath(path);
			} else {
				return StitchWithPath(path);
			}
		}

		public BaseStitch StitchWithPath(string path)
		{
			// A nested knot hands a global path upward until the root resolves it; the root drops
			// the leading colon when splitting.
			if (parent != null && StitchPathIsGlobal(path)) {
				return parent.StitchWithPath(path);
			}

			string nextStitchName = FirstStitchPathComponent(path);
			var stitch = StitchNamed(nextStitchName);
			
			// Keep looking into child knots...
			if (stitch != null) {
				// For example, 'intro:start' looks up 'intro' here, then asks that knot for
				// 'start'. If a tail remains but the found stitch is not a Knot, the lookup yields
				// null.
				var tailStitchPath = TailStitchPath(path);
				if(tailStitchPath != null) {
					var knot = stitch as Knot;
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
			// Tries this knot first, then each enclosing knot outward, so the nearest scope that
			// holds the path wins.
			var result = StitchWithPath(partialPath);
			if(result != null) {
				return result;
			} else if(parent != null) {
				return parent.FindStitch(partialPath);
			}
			return null;
		}
		
		// All stitch names, excluding "initial" 
		public List<string> AllStitchNames {
			get {
				// An indexed knot lists every range key, including stitches not yet loaded;
				// otherwise only built stitches are listed.
				if (indexedStitchRanges != null) {
					return new List<string>(indexedStitchRanges.Keys);
				} else {
					return new List<string>(stitches.Keys);
				}
			}
		}
		
		/// <summary>
		/// Returns null when this knot defines no building blocks.
		/// </summary>
		public ContentElement BuildingBlockWithName(string buildingBlockName)
		{
			if(buildingBlocks != null) {
				// Null for a name this knot lacks, so the search goes on in the knots around it.
				return buildingBlocks.GetOrDefault(buildingBlockName);
			}
			return null;
		}
	}
}
