/*
 * Outputs the content held in a building-block parameter, looked up by name each time it runs so
 * every call of the block can supply different content.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teltedor
{
	public class BuildingBlockValueContentElement : ContentElement {
		private string valueName;
		
		public BuildingBlockValueContentElement(IDictionary<string,object> def)
		{
			valueName = def["buildingBlockValue"] as string;
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{	
			// The innermost scope holding the name wins, and its value is turned into content anew
			// on each evaluation.
			object valObj = chunk.logicContext.BuildingBlockValueForParamName(valueName);
			ContentElement element = CreateWithDefinition(valObj);
			element.EvaluateInChunk(chunk);
		}
	}
}
