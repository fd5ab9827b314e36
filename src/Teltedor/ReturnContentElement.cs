/*
 * Evaluates an expression and stores it as the building block's return value, which
 * BuildingBlockFunction reads before closing the scope.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teltedor
{
	public class ReturnContentElement : ContentElement {
		private LogicValue valueToReturn;
		public ReturnContentElement(IDictionary<string,object> def)
		{
			valueToReturn = LogicValue.CreateWithDefinition(def["return"]);
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{	
			// With no scope pushed, the value is dropped.
			chunk.logicContext.ReturnValue = valueToReturn.EvaluateInContext(chunk.logicContext);
		}
	}
}
