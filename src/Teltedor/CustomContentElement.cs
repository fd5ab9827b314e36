/*
 * Holds a user-defined content type: a static registry maps names to runtime types, and each
 * evaluation creates the registered type from the element's converted dictionary and appends it to
 * the chunk.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

namespace Teltedor
{
	public class CustomContentElement : ContentElement {
		public Dictionary<string, object> userDictionary;
		static Dictionary<string, Type> registeredCustomClasses;
		
		public CustomContentElement(IDictionary<string,object> dictionary)
		{
			customContentClassName = dictionary["storyCustomContentClass"] as string;
			// The name must already be registered, because the dictionary indexer throws for an
			// unknown key.
			Type runtimeClassType = registeredCustomClasses[customContentClassName];
			var userContentDict = dictionary["dictionary"] as Dictionary<string, object>;
			
			userDictionary = new Dictionary<string, object>();
			foreach(KeyValuePair<string, object> kvp  in userContentDict) {
				var val = kvp.Value;
				
				// Plain scalars are kept as they are; other values become content elements when
				// CreateWithDefinition recognises them, and otherwise stay raw.
				if(val is string || val is int || val is float ||
				   val is double || val is Int64 || val is bool) {
					userDictionary[kvp.Key] = val;
				} else {
					var contentElement = CreateWithDefinition(val);
					if(contentElement != null) {
						userDictionary[kvp.Key] = contentElement;
					} else {
						userDictionary[kvp.Key] = val;
					}
				}
			}
		}
		
		public string customContentClassName { get ; protected set; }
		
		public static void RegisterCustomClass(string className, Type runtimeClassType)
		{
			if(registeredCustomClasses == null) {
				registeredCustomClasses = new Dictionary<string, Type>();
			}
			// Keys get a "Content" suffix: registering "Quiz" stores the type under "QuizContent",
			// which is the name definitions must use.
			string fullClassName = className + "Content";
			registeredCustomClasses[fullClassName] = runtimeClassType;
		}
		
		public override void EvaluateInChunk(StoryChunk chunk)
		{	
			Type runtimeClassType = null;
			if(!registeredCustomClasses.TryGetValue(customContentClassName, out runtimeClassType)) {
				return;
			}
			
			object[] constructorTakingDictionary = { userDictionary };
			// The registered type needs a constructor taking one dictionary, and a new instance is
			// made on every evaluation.
			var runtimeClassInstantiation = (IStoryCustomContent)Activator.CreateInstance(runtimeClassType, constructorTakingDictionary);
			chunk.AppendCustomContent(runtimeClassInstantiation);
		}
	}
}
