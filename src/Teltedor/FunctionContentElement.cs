/*
 * Evaluates one logic function as a string against the chunk's context and appends that text to
 * the chunk, so a function can print a value inline.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teltedor
{
	public class FunctionContentElement : ContentElement {
		public LogicFunction contentFunction;
		public FunctionContentElement(IDictionary<string,object> def)
		{
			contentFunction = LogicFunction.CreateFunctionWithDefinition(def);
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{	
			string evaluatedString = contentFunction.EvaluateAsStringInContext(chunk.logicContext);
			chunk.AppendString(evaluatedString);
		}
	}
}
