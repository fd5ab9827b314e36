/*
 * Keeps the story's history as an ordered list of chunks plus the initial logic context they grow
 * from, and reports which context is current. The latest chunk's context, or the initial one
 * before any chunk exists, stands for the present variables; a chunk in progress takes precedence
 * while Story evaluates it. Saving stores the initial context in full and each chunk as a diff
 * from the one before, and loading replays them in the same order. Observer notifications report
 * variables that changed between the last two contexts, or after a reset.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Newtonsoft.Json.Linq;

namespace Teltedor
{
	public class StoryState
	{
        public StoryState(Dictionary<string, object> initialVariableDeclarations)
        {
            chunks = new List<StoryChunk>();
            initialLogicContext = new LogicContext(null);
            initialLogicContext.MergeWithVariablesFromDictionary(initialVariableDeclarations);

            finished = false;
        }
        public StoryState (LogicContext initialLogicContext)
        {
            chunks = new List<StoryChunk>();
            this.initialLogicContext = initialLogicContext.Copy();

            finished = false;
        }

        #region Story current context

        /// <summary>
        /// Unlike the private currentLogicContext, this also sees a chunk that Story is still
        /// evaluating.
        /// </summary>
        public LogicContext CurrentLogicContext
        {
            get {
                if (chunkInProgress != null) {
                    return chunkInProgress.logicContext;
                } else if (NumberOfChunks > 0)  {                    
                    return LatestChunk.logicContext;
                } else {
                    return initialLogicContext;
                }
            }
        }
        public object GetVariable (string variableName)
        {
            return CurrentLogicContext.GetVariable(variableName);
        }

        public void SetVariable (string variableName, object value)
        {
            // The write goes to the current context and notifies the observer directly, separately
            // from the diff-based CheckUpdatedVariables.
            CurrentLogicContext.SetVariable(variableName, value);

            if (storyVariableObserver != null)
                storyVariableObserver.OnVariableChanged(variableName, value);
        }

        #endregion
        #region Data
 
        public JToken tokenOfData
        {
            get
            {
                JObject token = new JObject();

                token["InitialLogicContext"] = initialLogicContext.tokenOfData;

                // Compress LogicContexts for chunks
                LogicContext logicContext = initialLogicContext;
                JArray chunkArray = new JArray();
                foreach (StoryChunk chunk in chunks)
                {
                    // Each chunk is diffed against its predecessor's context and the first against
                    // the initial context. For example, with chunks A and B, A is stored relative
                    // to the initial context and B relative to A.
                    JToken chunkToken = chunk.TokenOfDataAsDiffFrom(logicContext);
                    logicContext = chunk.logicContext;
                    chunkArray.Add(chunkToken);
                }

                token["Chunks"] = chunkArray;

                token["Finished"] = finished;

                return token;
            }
        }

        public void LoadFromToken(JToken token, Story story)
        {
            // This may have been initialised with variables, so clear that data out
            initialLogicContext.tokenOfData = token["InitialLogicContext"];
            LogicContext logicContext = initialLogicContext;

            chunks.Clear();
            JArray chunkArray = (JArray)token["Chunks"];
            // Each chunk is rebuilt from the previous chunk's context in saved order, mirroring
            // tokenOfData.
            foreach (JToken chunkToken in chunkArray)
            {
                StoryChunk chunk = new StoryChunk(chunkToken, logicContext, story);
                chunks.Add(chunk);
                logicContext = chunk.logicContext;
            }

            finished = token.ChildAsObject<bool>("Finished");
        }

        #endregion
        #region Accessors

        public StoryChunk LatestChunk
        {
            get
            {
                if (chunks.Count > 0)
                    return chunks[chunks.Count - 1];

                return null;
            }
        }

        public void SetChunkInProgress(StoryChunk chunk)
        {
            // Story sets this before evaluating a chunk and clears it afterwards.
            chunkInProgress = chunk;
        }
        public void AddChunkInProgress()
        {
            // Appends whatever chunk is in progress, then empties the slot.
            chunks.Add(chunkInProgress);

            chunkInProgress = null;
        }

        #endregion
        #region Resetting State

        public void ResetHistory()
        {
            // Clears only the chunks and the finished flag; the initial context is kept.
            chunks.Clear();

            finished = false;
        }

        public void ResetWithLogicContextVariables(IDictionary<string, object> variables)
        {
            // The old context is captured before the history is cleared, because afterwards it
            // would read as the old initial context.
            LogicContext oldContext = currentLogicContext;
            
            ResetHistory();

            // Create new initial context
            initialLogicContext = new LogicContext();
            initialLogicContext.MergeWithVariablesFromDictionary(variables); // merges global declarations in
            
            // find changed variables and send them to observer
            var removedVariables = variables.Except(oldContext.variables);
            IDictionary<string, object> removedVariablesDict = removedVariables.ToDictionary(p => p.Key, p => p.Value);
            NotifyObserverOfUpdatedVariables(removedVariablesDict);
        }

        public void ResetChunksPreservingLogic()
        {
            // Keeps the current variables but drops the history, so those variables become the
            // starting context for future chunks.
            LogicContext currentLogicContext = CurrentLogicContext;

            ResetHistory();

            initialLogicContext = currentLogicContext;
        }
        public void RemoveLastChunkPreservingLogic()
        {
            if (chunks.Count > 0)
            {
                // Taken before removal, so the removed chunk's variables survive on the new last
                // chunk or, when no chunks are left, as the initial context.
                LogicContext newLogicContext = currentLogicContext;

                // Carry the removed chunk's logic context over to the new last chunk
                chunks.RemoveAt(chunks.Count-1);
                if (chunks.Count > 0)
                {
                    StoryChunk lastChunk = chunks.Last();

                    lastChunk.logicContext = newLogicContext;
                }
                else
                {
                    initialLogicContext = newLogicContext;
                }
            }
        }

        #endregion
        #region Properties

        public int NumberOfChunks { get { return chunks.Count; } }
        public bool Finished { get { return finished; } }

        #endregion
        #region Observer

        public IStoryVariableObserver storyVariableObserver;

        /// <summary>
        /// Check the updated variables when an operation has been processed
        /// </summary>
        public void CheckUpdatedVariables()
        {
            // Story calls this right after appending a chunk, so the comparison covers exactly
            // that chunk's changes.
            NotifyObserverOfUpdatedVariables(lastUpdatedVariables);
        }

        /// <summary>
        /// Performs all the observer notifications for the specified mapping of variables
        /// </summary>
        /// <param name="updatedVariables">Updated variables.</param>
        private void NotifyObserverOfUpdatedVariables(IDictionary<string, object> updatedVariables)
        {
            // Without an observer nothing is sent.
            if (storyVariableObserver != null) {
                foreach (KeyValuePair<string, object> kv in updatedVariables) {
                    storyVariableObserver.OnVariableChanged(kv.Key, kv.Value);
                }
            }
        }

        #endregion
        #region Private members

        private List<StoryChunk> chunks = new List<StoryChunk>();

        private StoryChunk latestChunk
        { 
            get {
                if (chunks.Count > 0)
                    return chunks[chunks.Count - 1];
                
                return null;
            }
        }
        private LogicContext currentLogicContext 
        {
            get {
                if (chunks.Count > 0)
                    return latestChunk.logicContext;

                return initialLogicContext;
            }
        }

        private IDictionary<string, object> lastUpdatedVariables
        {
            get
            {
                // Compares the latest chunk's variables with the context before it: the
                // second-last chunk, or the initial context when only one chunk exists. With no
                // chunks it returns an empty dictionary.
                LogicContext secondLastLogicContext = null;
                int chunkCount = chunks.Count;
                if (chunkCount >= 2)
                {
                    secondLastLogicContext = chunks[chunkCount - 2].logicContext;
                } 
                else if (chunkCount == 1)
                {
                    secondLastLogicContext = initialLogicContext;
                } else {
                    return new Dictionary<string, object>();
                }
                
                IDictionary<string, object> latestLogicContext = currentLogicContext.variables;
                IDictionary<string, object> secondLastLogicContextVariables = secondLastLogicContext.variables;
                return latestLogicContext.DictionaryOfAdditionsFromBase(secondLastLogicContextVariables);
            }
        }
        
        private StoryChunk chunkInProgress;
        private LogicContext initialLogicContext;

        private bool finished;

        #endregion
	}
}
