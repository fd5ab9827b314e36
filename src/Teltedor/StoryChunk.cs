/*
 * Records one step of story output: the stitch it entered and left, the text and custom content
 * produced, the options offered, extra data, and its own logic context. ProcessResult drives
 * evaluation by repeatedly evaluating the exit stitch's content. That content appends text,
 * options or custom content, and it may move the exit stitch and request another pass. Read counts
 * and sequence indices are kept in the chunk's logic context. The JToken constructor and
 * TokenOfDataAsDiffFrom convert a chunk to data and back, storing the context only as a diff from
 * the preceding chunk's context.
 */
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json.Linq;

namespace Teltedor
{
	public class StoryChunk
	{
        // Content data
        public bool silent;
        /// <summary>
        /// This is the chunk's own context; StoryState reads it as the current variables while this
        /// chunk is latest or in progress.
        /// </summary>
        public LogicContext logicContext;
        public Dictionary<string, object> extraData;

        public Story parent;

        public string entryStitchFullName;
        public string exitStitchFullName;

        public StoryChunk (string stitchFullName, LogicContext logicContext, Story parent) 
		{
            // With a previous context, the chunk works on the result of Copy and owns it through
            // contextOwner. With none, it starts a fresh context seeded with the entry stitch's
            // declarations from its knot chain.
            if (logicContext != null) {
                this.logicContext = logicContext.Copy();
                this.logicContext.contextOwner = this;
            }
            else {
                this.logicContext = new LogicContext(this);
                Stitch stitch = parent.FindStitch(stitchFullName, null).FirstStitch;
                this.logicContext.MergeWithVariablesFromDictionary(stitch.AllVariableDeclarations);
            }

            if ((stitchFullName == null) || (parent.FindStitch(stitchFullName, null) == null))
                Debug.LogError("Entry stitch doesn't exist!");

            // Entry and exit start equal; SetStitch moves only the exit as diverts are followed.
            entryStitchFullName = stitchFullName;
			exitStitchFullName = stitchFullName;
            extraData = new Dictionary<string, object>();

			if (parent == null)
				Debug.LogError("All story chunks need a story pointer");
			
			this.parent = parent;

            this.currentEvaluatedString = null;
            this.evaluatedContentObjects = new List<object>();
            
            this.shouldBreakForDivert = false;
            this.processing = false;
		}

        // Intermediate
        private string currentEvaluatedString;
        private List<object> evaluatedContentObjects;
        /// <summary>
        /// Stays null until the first option is appended.
        /// </summary>
        private List<StoryOption> options;
        private bool shouldBreakForDivert;

        private bool processing;
  
        #region Data

        /// <summary>
        /// Rebuilds a saved chunk by applying its diff on top of initialContext. That must be the
        /// context of the chunk saved before it, or the initial context for the first chunk.
        /// </summary>
        public StoryChunk (JToken token, LogicContext initialContext, Story story)
        {
            logicContext = initialContext.Copy();
            logicContext.contextOwner = this;
            logicContext.ApplyDiffFromToken(token["LogicContextDiff"]);

            entryStitchFullName = token.ChildAsObject<string>("EntryStitchName");
            exitStitchFullName = token.ChildAsObject<string>("ExitStitchName");

            parent = story;
            extraData = token.ChildAsObject<Dictionary<string, object>>("ExtraData");

            // Chunk out
            evaluatedContentObjects = new List<object>();
            JArray contentArray = (JArray)token["ContentArray"];
            foreach (JToken outputToken in contentArray)
            {
                if(outputToken.TryToObject<string>() != null)
                    evaluatedContentObjects.Add(outputToken.ToObject<string>());
                else if (outputToken is JObject) {
                    JObject outputObject = (JObject)outputToken;
                    JObject customContentObject = outputObject["StoryCustomContent"] as JObject;
                    // Objects without a StoryCustomContent entry, and types that fail the checks
                    // below, add nothing.
                    if (customContentObject != null)
                    {
                        string className = customContentObject.ChildAsObject<string>("className");
                        // className holds the full type name written by TokenOfDataAsDiffFrom. The
                        // type must be concrete and implement IStoryCustomContent, and
                        // Activator.CreateInstance needs a public parameterless constructor.
                        System.Type customContentDataType = System.Type.GetType(className);
                        if (customContentDataType != null && !customContentDataType.IsAbstract && typeof(IStoryCustomContent).IsAssignableFrom(customContentDataType))
                        {
                            var outputData = customContentObject["data"];
                            IStoryCustomContent customContent = (IStoryCustomContent)System.Activator.CreateInstance(customContentDataType);
                            customContent.tokenOfData = outputData;
                            
                            evaluatedContentObjects.Add(customContent);
                        }
                        else
                        {
                            Debug.LogError("Custom content type '" + className + "' is not a story custom content type");
                        }
                    }
                }
            }

            // Options
            JArray optionsArray = token["Options"] as JArray;
            // An empty or missing array leaves options null, matching a live chunk that offered no
            // choices.
            if (optionsArray != null && optionsArray.Count > 0) {
                options = new List<StoryOption>();
                foreach (JToken optionToken in optionsArray) {
                    StoryOption option = new StoryOption(optionToken);
                    options.Add( option );
                }
            }
            
            this.currentEvaluatedString = null;
            this.shouldBreakForDivert = false;
        }
        public JToken TokenOfDataAsDiffFrom(LogicContext previousContext)
        {
            JObject token = new JObject();

            // Only the differences from previousContext are stored, so chunks must be reloaded in
            // the order they were saved.
            token["LogicContextDiff"] = logicContext.TokenOfDataAsDiffFrom(previousContext);

            token["EntryStitchName"] = entryStitchFullName;
            token["ExitStitchName"] = exitStitchFullName;
            if (extraData != null) {
                token["ExtraData"] = JToken.FromObject(extraData);
            }
            // Chunk out
            JArray outputArray = new JArray();
            // Entries that are neither strings nor IStoryCustomContent are not written.
            foreach (object outputObject in evaluatedContentObjects) {
                if (outputObject is string) {
                    outputArray.Add(outputObject);
                }
                else if (outputObject is IStoryCustomContent) {
                    IStoryCustomContent customContent = (IStoryCustomContent)outputObject;

                    JObject outputTokenWrapper = new JObject();
                    JObject customContentToken = new JObject();
                    outputTokenWrapper["StoryCustomContent"] = customContentToken;

                    customContentToken["className"] = customContent.GetType().FullName;
                    customContentToken["data"] = customContent.tokenOfData;
                    
                    outputArray.Add(outputTokenWrapper);
                }
            }
            token["ContentArray"] = JToken.FromObject(outputArray);

            // Options
            if(options != null) {
                JArray optionsArray = new JArray();
                foreach (StoryOption option in options) {
                    optionsArray.Add(option.tokenOfData);
                }
                token["Options"] = optionsArray;
            }

            return token;
        }
        
        #endregion
        #region Accessors    
         
        public List<StoryOption> Options 
        {
            get {
                return options;
            }
        }

        public List<object> Content 
        {
            get { 
                return evaluatedContentObjects;
            }
        }

        public void ProcessResult ()
        {
            // While processing is true, plain text gathers in currentEvaluatedString. It is banked
            // as one entry when new content starts or when processing ends.
            processing = true;
            currentEvaluatedString = string.Empty;
            options = null;
            
            // chunk mover
            do
            {
                Stitch stitch = ExitStitch;
                // The flag is cleared before each pass, so the loop ends after the first pass
                // whose content does not divert.
                shouldBreakForDivert = false;

                // Evaluate 
                if (stitch.content != null)
                {
                    // The visit is counted before evaluation, so content that checks its own read
                    // count already sees it.
                    IncrementStitchReadCount(stitch);

                    stitch.content.EvaluateInChunk(this);
                }
            }
            while (shouldBreakForDivert == true); // this means we've left the stitch, so load the next one and carry on
            BankCurrentString();

            TrimWhitespace();

            processing = false;
        }

        public void SetStitch (Stitch stitch)
        {
            exitStitchFullName = stitch.fullName;
        }

        public Stitch ExitStitch
        {
            get
            {
                // Resolves the stored full name from the root on each access; a knot's name yields
                // its first stitch.
                return parent.FindStitch(exitStitchFullName, null).FirstStitch;
            }
        }

        public Stitch EntryStitch
        {
            get
            {
                return parent.FindStitch(entryStitchFullName, null).FirstStitch;
            }
        }

        public void AppendString (string str)
        {
            AppendString(str, false);
        }
        
        /// <summary>
        /// Example while processing: appending "a" then "b" leaves "ab" pending. Appending "c" with
        /// newContentObj banks "ab" and adds "c", giving ["ab","c"].
        /// </summary>
        public void AppendString (string str, bool newContentObj)
        {
            if (newContentObj) {
                if (processing) 
                    BankCurrentString(); // If adding more context content, reset current string build

                evaluatedContentObjects.Add(str);
            } else if (processing) {
                currentEvaluatedString += str;
            } else if (evaluatedContentObjects.Count == 0) {
                evaluatedContentObjects.Add(str);
            } else {
                for (int i = evaluatedContentObjects.Count - 1; i >= 0; i--) {
                    object obj = evaluatedContentObjects[i];
                    if (obj is string) {
                        string strObj = obj as string;
                        string combinedString = strObj + str;
                        evaluatedContentObjects[i] = combinedString;
                        break;
                    }
                }
            }
        }

        public void AppendOption(StoryOption option)
        {
            if (options == null) {
                options = new List<StoryOption>();
            }

            options.Add(option);
        }

        public void AppendCustomContent(IStoryCustomContent customContent)
        {
            // Banking first keeps text written before the custom content ahead of it in the output
            // order.
            BankCurrentString(); // If adding more context content, reset current string build

            evaluatedContentObjects.Add(customContent);
        }
        
        public BaseStitch FindStitch (string stitchPath)
        {
            // Relative paths resolve against the current exit stitch, which changes mid-evaluation
            // after a divert.
            return parent.FindStitch(stitchPath, ExitStitch.fullName);
        }

        public bool ShouldBreakForDivert 
        {
            get {
                return shouldBreakForDivert;
            }
            set {
                shouldBreakForDivert = value;
            }
        }

        #endregion

        #region Story State

        private void IncrementStitchReadCount(Stitch stitch)
        {
            int count = 0;
            // TryGetValue leaves count at 0 for an unseen stitch, so a first visit stores 1.
            logicContext.ReadCounts.TryGetValue(stitch.fullName, out count);
            count++;
            logicContext.ReadCounts[stitch.fullName] = count;
        }

        public bool HasReadStitchNamed(string stitchPath)
        {
            BaseStitch stitch = FindStitch(stitchPath);
            // A knot counts as read when any stitch inside it, at any depth, has been read.
            if(stitch is Knot) {
                return HasReadKnot(stitch as Knot);
            }
            return HasReadStitch(stitch as Stitch);
        }
        public bool HasReadKnot(Knot knot)
        {
            List<string> allStitchNames = knot.AllStitchNames;
            foreach (string name in allStitchNames) {
                BaseStitch stitch = knot.StitchWithPath(name);
                if (stitch is Knot) {
                    if (HasReadKnot(stitch as Knot))
                        return true;
                } else {
                    if (HasReadStitch( stitch as Stitch ))
                        return true;
                }
            }
            return false;
        }
        public bool HasReadStitch(Stitch stitch)
        {
            int count = ReadCountForStitch(stitch.fullName);
            if (count > 0)
                return true;

            return false;
        }

        public int ReadCountForStitch(string stitchPath)
        {
            BaseStitch stitchBase = FindStitch(stitchPath);
            if (stitchBase != null) {
                // Read counts are keyed by stitch full name, and a knot path resolves to its first
                // stitch, so a knot's count is that stitch's count.
                Stitch stitchTarget = stitchBase.FirstStitch;
                int count = 0;
                if (logicContext.ReadCounts.TryGetValue(stitchTarget.fullName, out count)) {
                    return count;
                }
                else {
                    return 0;
                }
            }
            // Unknown paths log an error and count as 0.
            Debug.LogError("ReadCountForStitch error: stitch not found: " + stitchPath);
            return 0;
        }

        #endregion
        #region Utilities

        private void BankCurrentString ()
        {
            // Empty pending text is not added, so banking twice in a row adds nothing.
            if (currentEvaluatedString != null && currentEvaluatedString.Length > 0)
                evaluatedContentObjects.Add(currentEvaluatedString);
            currentEvaluatedString = string.Empty;
        }

        private void TrimWhitespace()
        {
        }

        #endregion
        #region Building Blocks

        public void EvaluateBuildingBlock(string buildingBlockName)
        {
            ContentElement element = FindBuildingBlock(buildingBlockName);
            if (element != null)
            {
                element.EvaluateInChunk(this);
            } else {
                Debug.LogError("Could not find building block '"+buildingBlockName+"' in order to evaluate it.");
            }
        }

        public ContentElement FindBuildingBlock(string buildingBlockName)
        {
            // Searches from the entry stitch's knot outward through the enclosing knots, so the
            // nearest definition wins.
            for (Knot scopedEffectsParent = EntryStitch.parent; scopedEffectsParent != null; scopedEffectsParent = scopedEffectsParent.parent)
            {
                ContentElement ce = scopedEffectsParent.BuildingBlockWithName(buildingBlockName);
                if (ce != null) {
                    return ce;
                }
            }

            return null;
        }

        #endregion
        #region Sequences

        public int SequenceIndexForSequenceId(string uniqueId)
        {
            // A sequence not yet recorded in this context starts at index 0.
            if (logicContext.SequenceElementIndices.ContainsKey(uniqueId))
                return logicContext.SequenceElementIndices[uniqueId];

            return 0;
        }

        public void SetSequenceIndexForSequenceId(int index, string uniqueId)
        {
            logicContext.SequenceElementIndices[uniqueId] = index;
        }

        #endregion
    }
}
