/*
 * Holds story state for logic evaluation: global variables, read counts and per-sequence indices,
 * plus a stack of building-block scopes whose parameters shadow globals. Lookups search the scope
 * stack from innermost outward before the globals, and a variable write updates every shadowing
 * scope as well as the global. Callers push a scope, set parameters, run the block, then read
 * ReturnValue before popping. The state can be copied, saved whole through tokenOfData, or saved
 * and restored as a diff against an earlier context.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;	

namespace Teltedor
{	
	public class LogicContext {
		public object contextOwner;
		
		IDictionary<string, int> sequenceElementIndices;
		
		public IDictionary<string, object> variables;
		IDictionary<string, int> readCounts;

		// One object is local to all content written at once
		IList<IDictionary<string, object>> buildingBlockEvaluationStack;
		
		public LogicContext ()
		{	
			variables = new Dictionary<string, object>();
			readCounts = new  Dictionary<string,int>();
			sequenceElementIndices = new Dictionary<string, int>();
			buildingBlockEvaluationStack = new List<IDictionary<string,object>>();
		}
		
		public LogicContext (object owner) : this()
		{
			contextOwner = owner;
		}
		
		/// <summary>
		/// The scope stack is not copied, so the copy starts with no building-block scopes.
		/// </summary>
		public LogicContext Copy()
		{
			var copy = new LogicContext(contextOwner);
			copy.MergeWithVariablesFromDictionary(variables);
			copy.readCounts.AddEntriesFromDictionary<string, int>(readCounts);
			copy.sequenceElementIndices.AddEntriesFromDictionary<string, int>(sequenceElementIndices);
			return copy;
		}
		
		public JToken TokenOfDataAsDiffFrom(LogicContext previousContext)
		{
			// Each dictionary is reduced against the matching one in previousContext and stored
			// under its own key; ApplyDiffFromToken reads these exact keys, so the names on both
			// sides must stay the same.
			JObject obj = new JObject();
			
			var diffVariables = JToken.FromObject(variables.DictionaryOfAdditionsFromBase(previousContext.variables));
			obj["DiffVariables"] = diffVariables;
			
			var diffReadCounts = JToken.FromObject(readCounts.DictionaryOfAdditionsFromBase(previousContext.readCounts));
			obj["DiffReadCounts"] = diffReadCounts;
			
			var diffSequenceElementIndices = JToken.FromObject(sequenceElementIndices.DictionaryOfAdditionsFromBase(previousContext.sequenceElementIndices));
			obj["DiffSequenceElementIndices"] = diffSequenceElementIndices;
			
			return obj;
		}
		
		public void ApplyDiffFromToken(JToken diffToken)
		{	
			var diffVariables = diffToken.ChildAsObject<IDictionary<string, object>>("DiffVariables");
			MergeWithVariablesFromDictionary(diffVariables);
	
			var diffReadCounts = diffToken.ChildAsObject<IDictionary<string, int>>("DiffReadCounts");
			readCounts.AddEntriesFromDictionary<string, int>(diffReadCounts);
			
			var diffSequenceElementIndices = diffToken.ChildAsObject<IDictionary<string, int>>("DiffSequenceElementIndices");
			sequenceElementIndices.AddEntriesFromDictionary<string, int>(diffSequenceElementIndices);
		}
		
		public void MergeWithVariablesFromDictionary(IDictionary<string, object> dictionary)
		{
			// Merge defined variables with current set of variables
			variables.AddEntriesFromDictionary<string, object>(dictionary);
		}
		
		public JToken tokenOfData
		{
			// The getter always writes Variables but leaves out ReadCounts and
			// SequenceElementIndices when they are empty; the setter always replaces variables,
			// but keeps the current counts or indices when their key is missing.
			get{
				JObject obj = new JObject();
				obj["Variables"] = JToken.FromObject(variables);
				if(readCounts != null && readCounts.Count > 0)
					obj["ReadCounts"] = JToken.FromObject(readCounts);
				if(sequenceElementIndices != null && sequenceElementIndices.Count > 0)
					obj["SequenceElementIndices"] = JToken.FromObject(sequenceElementIndices);
				return obj;
			}
			set{
				JToken obj = value;
				variables = obj.ChildAsObject<IDictionary<string, object>>("Variables");
				if(obj["ReadCounts"] != null) {
					IDictionary<string,int> readCountsObj = obj.ChildAsObject<IDictionary<string, int>>("ReadCounts");
					// explicitly convert from JObject to IDictionary
					this.readCounts = new Dictionary<string, int>(readCountsObj);
				}
				if(obj["SequenceElementIndices"] != null) {
					IDictionary<string,int> seObj = obj.ChildAsObject<IDictionary<string, int>>("SequenceElementIndices");
					// explicitly convert from JObject to IDictionary
					sequenceElementIndices = new Dictionary<string, int>(seObj);
				}
			}
		}
		public IDictionary<string, int> SequenceElementIndices {
			get {
				return sequenceElementIndices;
			}
		}
		
		public IDictionary<string, int> ReadCounts {
			get {
				return readCounts;
			}
		}
		
		public object GetVariable(string varName)
		{
			// look through building block eval stack
			object result = BuildingBlockValueForParamName(varName);
			if(result != null) {
				return result;
			}
			
			if(variables.TryGetValue(varName, out result)) {
				return result;
			}
			return null;
		}
		public void SetVariable(string varName, object value)
		{	
			// Overwrite any params shadowing this variable
			for(int i = buildingBlockEvaluationStack.Count-1; i>= 0; i--) {
				// Every level holding the name is updated, not only the innermost: with stack
				// [{x:1},{x:2}], setting x to 5 gives [{x:5},{x:5}] and a global x of 5.
				IDictionary<string, object> currentStackLevel = buildingBlockEvaluationStack[i];
				if(currentStackLevel.ContainsKey(varName)) {
					currentStackLevel[varName] = value;
				}
			}
			
			// Set the val
			variables[varName] = value;
		}
		
		public int GetVariableAsInt(string varName)
		{
			var value = GetVariable(varName);
			// A missing variable reads as 0; a present one goes through Convert.ToInt32, so true
			// gives 1.
			if(value != null)
				return Convert.ToInt32(value);
			return 0;
		}
		
		// Building block params are not permanent, and get token away when their stitch runs out of content.
		public object BuildingBlockValueForParamName(string paramName)
		{
			// Building block params
			for(int i = buildingBlockEvaluationStack.Count-1; i>= 0; i--) {
				IDictionary<string, object> currentStackLevel = buildingBlockEvaluationStack[i];
				object arg;
				if(currentStackLevel.TryGetValue(paramName, out arg)) {
					return arg;
				}
			}
			return null;
		}
		
		public void SetBuildingBlockValueForParamName(object val, string paramName)
		{
			IDictionary<string, object> currentStackLevel = null;
			int totalStackLevels = buildingBlockEvaluationStack.Count;
			// Only the innermost scope is written, and with no scope pushed the call does nothing.
			// A null value removes the name, so later lookups fall through to outer scopes or
			// globals.
			if(totalStackLevels > 0) {
				currentStackLevel = buildingBlockEvaluationStack[totalStackLevels -1];
				if(val != null) {
					currentStackLevel[paramName] = val;
				} else {
					currentStackLevel.Remove(paramName);
				}
			}
		}
		
		public void PushBuildingBlockScope()
		{
			buildingBlockEvaluationStack.Add(new Dictionary<string,object>());
		}
		
		public void PopBuildingBlockScope()
		{
			int stackLevel = buildingBlockEvaluationStack.Count;
			if(stackLevel > 0) {
				buildingBlockEvaluationStack.RemoveAt(stackLevel-1);
			}
		}
		
		public object ReturnValue {
			get {
				// The return value lives in the scope stack under a reserved parameter name, so it
				// disappears when its scope is popped.
				return BuildingBlockValueForParamName("__RETURN__");
			}
			set {
				SetBuildingBlockValueForParamName(value, "__RETURN__");
			}
		}
	}
}
