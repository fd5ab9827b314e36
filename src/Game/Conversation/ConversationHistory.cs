/*
 * Records what a conversation has already used (topics, fact strings and items) and whether the
 * character has been spoken to. Topics and facts are saved to JSON as they are. Items are saved
 * only as their names and are rebuilt from the shared item data on load.
 */
using Game.Conversation;
using GameResources.Items;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Game.Conversation
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConversationHistory
    {
        [JsonProperty]
        private HashSet<ConversationTopic> _usedTopics = new HashSet<ConversationTopic>();
        [JsonProperty]
        private HashSet<string> _usedFacts = new HashSet<string>();
        /// <summary>
        /// This set has no JsonProperty, so it is not saved directly; usedItemNames below saves and
        /// restores it.
        /// </summary>
        private HashSet<IItem> _usedItems = new HashSet<IItem>();

        public ICollection<ConversationTopic> usedTopics
        {
            get { return _usedTopics.AsReadOnly(); }
        }

        public ICollection<string> usedFacts
        {
            get { return _usedFacts.AsReadOnly(); }
        }

        public ICollection<IItem> usedItems
        {
            get { return _usedItems.AsReadOnly(); }
        }

        /// <summary>
        /// Under opt-in serialization this flag has no JsonProperty, so it is not saved with the
        /// history.
        /// </summary>
        public bool hasSpokenTo { get; set; }

        /// <summary>
        /// Adding a topic that is already in the set does nothing. Topics compare by subject,
        /// category and NPC reply, so a separately built but matching topic also counts as present.
        /// </summary>
        public void AddUsedTopic(ConversationTopic topic)
        {
            _usedTopics.Add(topic);
        }

        public void RemoveUsedTopic(ConversationTopic topic)
        {
            _usedTopics.Remove(topic);
        }

        public void AddUsedFact(string fact)
        {
            _usedFacts.Add(fact);
        }

        public void RemoveUsedFact(string fact)
        {
            _usedFacts.Remove(fact);
        }

        public void AddUsedItem(IItem item)
        {
            _usedItems.Add(item);
        }

        public void RemoveUsedItem(IItem item)
        {
            _usedItems.Remove(item);
        }

        #region Serialization

        /// <summary>
        /// The getter turns each item into its name. The setter clears the items and looks each
        /// name up in the shared item data, so a load replaces the current set instead of adding to
        /// it. Two items with the same name are saved as one entry.
        /// </summary>
        [JsonProperty]
        private HashSet<string> usedItemNames
        {
            get
            {
                var names = new HashSet<string>();
                foreach (var item in _usedItems)
                {
                    names.Add(item.name);
                }
                return names;
            }
            set
            {
                _usedItems.Clear();
                foreach(var name in value)
                {
                    var item = itemData.items[name];
                    _usedItems.Add(item);
                }
            }
        }

        private static IItemData itemData
        {
            get { return GameResources.Static.itemData; }
        }
    
        #endregion
    }
}
