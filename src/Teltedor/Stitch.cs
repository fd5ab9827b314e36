/*
 * Builds a stitch's content tree from its JSON definition and collects default variable
 * declarations from every enclosing knot. Content creation is bracketed by BeginNamespace and
 * EndNamespace on the stitch's full name, and the two calls must stay paired around
 * CreateWithDefinition.
 */
using System.Collections.Generic;

namespace Teltedor
{
    public class Stitch : BaseStitch
    {
        public ContentElement content;

        public Stitch (object definition, string name, Knot parent) : base(name, parent, parent.story)
        {
            // A dictionary holds the content under "content"; any other definition is treated as
            // the content itself.
            if (definition is Dictionary<string, object>) {
                Dictionary<string, object> dict = definition as Dictionary<string, object>;

                // Missing "content" key means nothing rather than an empty root sequence for some reason
                object contentDefinition = dict.GetOrDefault("content");
                if (contentDefinition == null)
                    contentDefinition = new List<object>();

                SequenceContentElement.BeginNamespace(fullName);
                content = ContentElement.CreateWithDefinition(contentDefinition);
                SequenceContentElement.EndNamespace();
            } else {
                SequenceContentElement.BeginNamespace(fullName);
                content = ContentElement.CreateWithDefinition(definition);
                SequenceContentElement.EndNamespace();
            }
        }
        
        public override Stitch FirstStitch 
        {
            get { return this; } // for simplification with BaseStitch.FirstStitch
        }

        public Dictionary<string, object> AllVariableDeclarations 
        {
            get
            {
                // A new dictionary is built on each get, so callers can change it without touching
                // the knots' declarations.
                Dictionary<string, object> mergedDictionary = new Dictionary<string, object>();
                // go up through parents to knot and gather variable default declarations
                for (Knot scopedEffectsParent = parent; scopedEffectsParent != null; scopedEffectsParent = scopedEffectsParent.parent)
                {
                    // Names must be unique across the whole chain: Dictionary.Add throws
                    // ArgumentException when a knot repeats a name declared by an enclosing knot.
                    foreach (KeyValuePair<string, object> kv in scopedEffectsParent.variableDeclarations)
                        mergedDictionary.Add(kv.Key, kv.Value);
                }

                return mergedDictionary;
            }
        }
    }
}
