/*
 * Shows one alternative per evaluation and advances an index that the chunk stores under an id
 * assigned at construction. A Sequence stays on its last element, and a Cycle wraps back to the
 * start. Ids come from a static namespace and counter, so building the same content again in the
 * same order inside BeginNamespace gives the same ids.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Teltedor
{
	public class SequenceContentElement : ContentElement
	{
		static int sequenceUniqueIdNamespaceCounter = 0;
		
		public List<ContentElement> contentElements;
		public Type sequenceType;
		public string sequenceUniqueId;
		static string sequenceUniqueIdNamespace;

		public enum Type
		{
			Sequence,
			Cycle
		}

		public SequenceContentElement(List<object> array, Type sequenceType)
		{
			contentElements = new List<ContentElement>();
			// Unsupported entries are logged and skipped, so indices count only the elements that
			// were kept.
			foreach(object obj in array) {
				var element = ContentElement.CreateWithDefinition(obj);
				if(element != null) {
					contentElements.Add(element);
				} else {
					Debug.LogError("Error: Unsupported content: " + obj.ToString());
				}
			}

			this.sequenceType = sequenceType;
			this.sequenceUniqueId = NextSequenceUniqueId();
		}

		public override void EvaluateInChunk(StoryChunk chunk)
		{
			int nextIndex = chunk.SequenceIndexForSequenceId(sequenceUniqueId);

			if(sequenceType == Type.Sequence) {
				// Clamps past the end: with 3 elements and stored index 5, element 2 is shown and
				// 3 is stored.
				if(nextIndex >= contentElements.Count) {
					nextIndex = contentElements.Count - 1;
				}
			} else if (sequenceType == Type.Cycle) {
				// Wraps around: with 3 elements and stored index 4, element 1 is shown and 2 is
				// stored.
				nextIndex = nextIndex % this.contentElements.Count;
			}

			var nextContent = contentElements[nextIndex];
			nextContent.EvaluateInChunk(chunk);

			nextIndex++;
			chunk.SetSequenceIndexForSequenceId(nextIndex, sequenceUniqueId);
		}

		public static void ResetSequenceUniqueIds()
		{
			sequenceUniqueIdNamespaceCounter = 0;
		}

		public static string NextSequenceUniqueId()
		{
			if(sequenceUniqueIdNamespace == null) {
				Debug.LogError("All sequences should have a namespace");
			}
			var uid = sequenceUniqueIdNamespaceCounter;
			sequenceUniqueIdNamespaceCounter += 1;
			// The id is the namespace followed by the counter, so namespace "intro" yields
			// "intro0" and then "intro1".
			return sequenceUniqueIdNamespace + uid.ToString();
		}

		public static void BeginNamespace(string namespaceStr)
		{
			sequenceUniqueIdNamespace = namespaceStr;
			sequenceUniqueIdNamespaceCounter = 0;
		}

		public static void EndNamespace()
		{
			if(sequenceUniqueIdNamespace == null) {
				Debug.LogError("Sequence namespace expected to be non-nil");
			}
			sequenceUniqueIdNamespace = null;
		}
	}
}
