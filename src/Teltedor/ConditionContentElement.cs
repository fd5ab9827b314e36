/*
 * Picks one of two optional branches by evaluating a logic condition, built once from the
 * "condition" entry, against the chunk's context each time it runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teltedor
{
	public class ConditionContentElement : ContentElement {
		private LogicFunction condition;
		private ContentElement then;
		private ContentElement otherwise;
		
		public ConditionContentElement(IDictionary<string,object> def)
		{
			var conditionDefinition = def["condition"];
			condition = LogicFunction.CreateFunctionWithDefinition(conditionDefinition as Dictionary<string,object>);
			
			object thenDef = null;
			// Both branches are optional; with neither present, or the chosen one missing,
			// evaluation adds nothing to the chunk.
			if(def.TryGetValue("then", out thenDef)) {
				then = ContentElement.CreateWithDefinition(thenDef);
			}
			object otherwiseDef = null;
			if(def.TryGetValue("otherwise", out otherwiseDef)) {
				otherwise = ContentElement.CreateWithDefinition(otherwiseDef);
			}
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{	
			bool conditionTrue = condition.EvaluateAsBoolInContext(chunk.logicContext);
			if(conditionTrue) {
				if(then != null) {
					then.EvaluateInChunk(chunk);
				}
			} else {
				if(otherwise != null) {
					otherwise.EvaluateInChunk(chunk);
				}
			}
		}
	}
}
