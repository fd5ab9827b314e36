/*
 * Turns a definition into a named action that, unless the chunk is silent, goes with optional user
 * data to the chunk parent's TriggerAction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teltedor
{
	public class ActionContentElement : ContentElement {
		public string actionName;
		public Dictionary<string, object> userInfo;
		
		public ActionContentElement(IDictionary<string,object> def)
		{
			actionName = def["action"] as string;
			
			object uInfo = null;
			// "userInfo" is optional; when it is absent or not a Dictionary, userInfo stays null.
			def.TryGetValue("userInfo", out uInfo);
			
			userInfo = uInfo as Dictionary<string, object>;
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{	
			if(!chunk.silent) {
				chunk.parent.TriggerAction(actionName, userInfo);
			}
		}
	}
}
