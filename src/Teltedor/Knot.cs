using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Teltedor
{
	/// <summary>
	/// Common base for stitches and knots. fullName is a colon-separated path built from the
	/// parent's fullName.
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

			// An unnamed stitch has a null fullName. Under a named parent the name is appended:
			// "forest" and "gate" give "forest:gate". Without one it becomes global: ":gate".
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
			// path must be non-empty. A leading colon marks a global path.
			return path [0] == ':';
		}
		
		public List<string> StitchPathComponents (string path)
		{
			List<string> paths = new List<string> (path.Split (':'));
			// Empty pieces are removed, so leading or doubled colons are ignored: ":a::b" gives
			// ["a","b"].
			paths.RemoveAll (String.IsNullOrEmpty); 
			return paths;
		}
		
		public string FirstStitchPathComponent (string path)
		{
			List<string> paths = this.StitchPathComponents (path);
			// Throws if the path has no non-empty component.
			return paths [0];
		}
		
		/// <summary>
		/// Drops the first component: "a:b:c" gives "b:c". A single component gives null. A leading
		/// global colon is not kept.
		/// </summary>
		public string TailStitchPath (string path)
		{
			List<string> paths = this.StitchPathComponents (path);
			if (paths.Count > 1) {
				return string.Join (":", paths.GetRange (1, paths.Count - 1).ToArray ());
			}

			return null;
		}







		/// <summary>
		/// A list definition becomes a Stitch, a dictionary with "initial" becomes a Knot, and any
		/// other dictionary becomes a Stitch.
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
		/// The first matching key wins. A dictionary with both "option" and "condition" becomes an
		/// option, and "sequence" wins over "cycle". A "doFuncs" value that is not a list gives
		/// null, and then "storyCustomContentClass" is not checked.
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


			// Null means the definition is unsupported. Callers decide whether that is an error.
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
				ContentElement newContent = CreateWithDefinition(item);
				if (newContent != null) {
					this.contentList.Add(newContent);
				} else {
					// Unsupported items are left out of contentList. The error is logged unless
					// the item is a dictionary with "debugOnlyOption".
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

				// Stops right after a divert, so content after it is not evaluated in this chunk.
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
			// Every key except "option" and "linkPath", including "condition", also goes into
			// userInfo. userInfo stays null if there is no such key.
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
			// A condition that is not a dictionary is ignored, and the option is then always
			// included.
			if (def.TryGetValue ("condition", out conditionDef)) {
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
				// Each StoryOption gets this same userInfo instance, not a copy.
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
			// On success the break flag is set before the stitch switches to the destination's
			// first stitch. On failure the stitch is set to null and the flag is not set.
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
}
