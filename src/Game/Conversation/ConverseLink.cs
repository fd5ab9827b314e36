/*
 * Connects a source conversation topic to an optional target topic and records whether the journey
 * between them is known. The factory stores one or two topics. A link built without a target holds
 * only the source, and the target property then returns that source. Links compare and hash by
 * topic subjects alone, so the known-journey flag and topic categories do not affect equality.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;

namespace Game.Conversation
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConverseLink : IEquatable<ConverseLink>
    {
        #region Persistent Data

        [JsonProperty] private List<ConversationTopic> _conversationTopics;
        [JsonProperty] private bool _knownJourney;

        #endregion

        #region Static Data

        public IList<ConversationTopic> conversationTopics
        {
            get { return _conversationTopics.AsReadOnly(); }
        }

        public bool knownJourney
        {
            get { return _knownJourney; }
        }

        public ConversationTopic sourceConversationTopic
        {
            get { return conversationTopics[0]; }
        }

        public ConversationTopic targetConversationTopic
        {
            // Mathf.Min clamps the index. With two topics it reads index 1. With one topic, Count
            // - 1 is 0, so the source is returned.
            get { return conversationTopics[Mathf.Min(1, conversationTopics.Count - 1)]; }
        }

        #endregion

        public ConverseLink() { }

        public static ConverseLink CreateLinkBetweenConversationTopics(ConversationTopic sourceTopic,
            ConversationTopic targetTopic, bool journeyKnown)
        {
            var link = new ConverseLink();
            link._knownJourney = journeyKnown;
            // A null target gives a one-element list instead of storing null as the second topic.
            if (targetTopic != null)
            {
                link._conversationTopics = new List<ConversationTopic> {sourceTopic, targetTopic};
            }
            else
            {
                link._conversationTopics = new List<ConversationTopic> { sourceTopic };
            }
            
            return link;
        }

        public override bool Equals(object obj)
        {
            if (obj is ConverseLink)
            {
                return Equals((ConverseLink)obj);
            }
            return false;
        }

        public bool Equals(ConverseLink other)
        {
            return other.GenerateNameForComparison() == GenerateNameForComparison();
        }

        public override int GetHashCode()
        {
            return GenerateNameForComparison().GetHashCode();
        }

        private string GenerateNameForComparison()
        {
            // A link from "Paris" to "London" gives "Paris -> London". A source-only link to
            // "Paris" gives " -> Paris".
            return conversationTopics.Count == 1
                ? string.Format(" -> {0}", conversationTopics[0].subject)
                : string.Format("{0} -> {1}", conversationTopics[0].subject, conversationTopics[1].subject);
        }
    }
}
