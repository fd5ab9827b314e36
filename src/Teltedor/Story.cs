/*
 * Unity component that loads a story from JSON and then advances it chunk by chunk. Awake parses
 * the asset into a root Knot and seeds a StoryState with the first stitch's variable declarations,
 * so it must run before any other call. Begin or ContinueFrom resolves a stitch path and hands it
 * to ProcessNewChunkWithStitch, which evaluates a new StoryChunk against the current logic context
 * and appends it to the state. External code can also register delegates by action name and fire
 * them through TriggerAction.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Teltedor
{
	public class Story : MonoBehaviour 
	{
        // MonoBehaviour
        
        [HideInInspector]
        public StoryState state;

        #region Inspector

        public TextAsset mainJSON;

        public TextAsset indexedContentText;

        #endregion

        #region MonoBehaviour + Initialisation

        public void Awake() // After inspector has setup Assets
        {
            Dictionary<string, object> rootObject = Utils.JSON.ToObject(Utils.JSON.Deserialise(mainJSON.text)) as Dictionary<string, object>;
            
            rootKnot = new Knot(rootObject, indexedContentText, this);
            state = new StoryState(rootKnot.FirstStitch.AllVariableDeclarations);

            // Released after parsing; the knot tree built above holds the story from here on.
            mainJSON = null; // Don't need this after deserialisation
        }

        #endregion

        #region External Actions

        public delegate void ActionDelegate(IDictionary<string, object> arguments);

        private Dictionary<string, HashSet<ActionDelegate>> actionDelegates = new Dictionary<string, HashSet<ActionDelegate>>();

        public void RegisterForAction(string inkActionName, ActionDelegate targetDelegate)
        {
            // Keeping a HashSet per name means registering the same delegate twice still calls it
            // once per trigger.
            HashSet<ActionDelegate> mergedActionsHashSet = actionDelegates.GetOrDefault(inkActionName);
            if (mergedActionsHashSet == null)
            {
                mergedActionsHashSet = new HashSet<ActionDelegate>();
                actionDelegates[inkActionName] = mergedActionsHashSet;
            }
            mergedActionsHashSet.Add(targetDelegate);
        }

        public void TriggerAction(string inkActionName, Dictionary<string, object> userInfo)
        {
            // Names with no registered delegates are ignored.
            var mergedActionsHashSet = actionDelegates.GetOrDefault(inkActionName);
            if (mergedActionsHashSet != null)
            {
                foreach (var action in mergedActionsHashSet)
                    action(userInfo);
            }
        }

        #endregion

        #region Start Story + Ink Navigation

        public void Begin ()
        {
            ProcessNewChunkWithStitch(rootKnot.FirstStitch, false);
        }

        public StoryChunk ContinueFrom (string stitchPath, bool silently = false)
        {   
            string currentStitchName = null;
            StoryChunk latestChunk = state.LatestChunk;
            // When there is a latest chunk with an exit stitch, the path resolves relative to that
            // stitch. Otherwise it is looked up from the root.
            if (latestChunk != null) {
                Stitch latestExit = latestChunk.ExitStitch;
                if (latestExit != null)
                {
                    currentStitchName = latestExit.fullName;
                }
            }

            BaseStitch fromStitch = FindStitch(stitchPath, currentStitchName);

            if (fromStitch != null) {
                return ProcessNewChunkWithStitch(fromStitch.FirstStitch, silently);
            } else {
                Debug.LogError("Warning: Could not start story from '" + stitchPath + "' because that stitch could not be found in the current context");
                return null;
            }
        }

        public StoryChunk PeekAheadFrom(string stitchPath) {
            return ContinueFrom(stitchPath, true);
        }

        public void ResetAll ()
        {
            Dictionary<string, object> allVariables = rootKnot.FirstStitch.AllVariableDeclarations;
            state.ResetWithLogicContextVariables(allVariables);
        }

        #endregion

        #region Properties

        public bool IsFinished {
            get {
                // A chunk's options stay null unless at least one option was appended or loaded,
                // so a latest chunk without choices marks the end.
                if (state.NumberOfChunks > 0) 
                    return state.LatestChunk.Options == null;

                return false; // No chunks, so we've not even started yet
            }
        }

        #endregion

        #region Implementation

        private StoryChunk ProcessNewChunkWithStitch (Stitch stitch, bool silently)
        {
            StoryChunk newChunk = new StoryChunk(stitch.fullName, state.CurrentLogicContext, this);
            newChunk.silent = silently;
            
            // Marking the chunk in progress makes StoryState.CurrentLogicContext return its
            // context during evaluation, so variable writes land on the new chunk.
            state.SetChunkInProgress(newChunk);

            newChunk.ProcessResult();
            
            // The history keeps only non-silent chunks, and CheckUpdatedVariables runs only for
            // them.
            if (silently == false) {
                state.AddChunkInProgress();
                state.CheckUpdatedVariables();
            }
            
            // This also clears the in-progress slot on the silent path, where AddChunkInProgress
            // did not run.
            state.SetChunkInProgress(null);

            return newChunk;
        }

        /// <summary>
        /// Finds the Stitch by path: a path starting with ':' is absolute,
        /// any other path is relative to the parent path if one is given, otherwise searched from the root.
        /// </summary>
        public BaseStitch FindStitch (string stitchPath, string parentPath)
        {
            // stitchPath must be non-empty, since its first character is read.
            if (stitchPath[0] == ':') {
                // Absolute path
                return rootKnot.StitchWithPath(stitchPath);
            }

            if (parentPath != null) {
                // Relative path
                BaseStitch parentBase = rootKnot.StitchWithPath(parentPath);
                // A parent path naming a stitch is widened to its enclosing knot, so the relative
                // lookup always runs from a Knot.
                if((parentBase is Knot) == false) {
                    parentBase = parentBase.parent;
                }
                Knot currentKnot = parentBase as Knot;
                return currentKnot.FindStitch(stitchPath);
            }

            return rootKnot.StitchWithPath(stitchPath);
        }

        private Knot rootKnot;

        #endregion
    }
}
