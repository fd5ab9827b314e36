/*
 * Runs a list of logic functions only for their effects on the chunk's context, discarding their
 * results and appending no text, and stops early once a function has set up a divert.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Teltedor
{
	public class FunctionArrayContentElement : ContentElement {
		private List<FunctionContentElement> functionContentElements;
		public FunctionArrayContentElement(List<object> funcs)
		{
			functionContentElements = new List<FunctionContentElement>();
			
			foreach(object entity in funcs) {
				var matchingDictionary = entity as Dictionary<string,object>;
				// Each entry is expected to be a function definition dictionary.
				var content = new FunctionContentElement(matchingDictionary);
				functionContentElements.Add(content);
			}
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{
			foreach(var content in functionContentElements)
			{
				var func = content.contentFunction;
				func.EvaluateInContext(chunk.logicContext);
				
				// Divert detected.. quit now!
				if(chunk.ShouldBreakForDivert) {
					return;
				}
			}
		}
	}
}
