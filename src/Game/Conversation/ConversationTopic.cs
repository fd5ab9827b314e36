/*
 * Describes one conversation option: a subject and a category, plus the player line, the NPC
 * reply, a stat-boost flag and nested responses for NPC exchanges. Instances come from the static
 * factories. Each factory sets the subject and category and fills only the fields its category
 * uses. City topics find their city, and so their display name, by looking up the subject in the
 * shared map data. Equality and hashing share one key built from subject, category number and NPC
 * reply. That key decides when topics count as duplicates in hash sets such as the conversation
 * history.
 */
using System;
using System.Collections.Generic;
using GameResources;
using GameResources.MapData;
using Newtonsoft.Json;

namespace Game.Conversation
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConversationTopic : IEquatable<ConversationTopic>
    {
        public enum CategoryType
        {
            City,
            Goodbye,
            FoggConversation,
            NPCRemark,
            NPCResponse,
        }

        public static ConversationTopic MakeCityTopicAboutCity(ICityInfo city)
        {
            return new ConversationTopic(city.name, CategoryType.City);
        }
        
        /// <summary>
        /// Goodbye ConversationTopic
        /// </summary>
        public static ConversationTopic GoodbyeTopicWithText(string goodbyeText)
        {
            return new ConversationTopic(goodbyeText, CategoryType.Goodbye);
        }

        /// <summary>
        /// For Fogg topics.
        /// </summary>
        public static ConversationTopic FoggTopicWithSubject(string subject)
        {
            return new ConversationTopic(subject, CategoryType.FoggConversation);
        }

        /// <summary>
        /// Bottom line remark from the NPC in a NPC response exchange.
        /// </summary>
        public static ConversationTopic ConversationCategoryNPCRemark(string remarkText, IList<ConversationTopic> responses)
        {
            // Every remark has the same subject "...", so two remarks differ in equality only by
            // their NPC reply.
            return new ConversationTopic("...", CategoryType.NPCRemark)
            {
                NPCreply = remarkText,
                responses = responses,
            };
        }

        /// <summary>
        /// The conversation exchange response opened from a [..] topic replay.
        /// </summary>
        public static ConversationTopic ResponseToNPC(string reply, string PPline, string NPCreply, bool winStatBoost)
        {
            // The player's reply becomes the subject, so it is what displayName shows for this
            // topic.
            return new ConversationTopic(reply, CategoryType.NPCResponse)
            {
                PPline = PPline,
                NPCreply = NPCreply,
                statBoost = winStatBoost,
            };
        }

        #region Persistent Data

        [JsonProperty] private string _subject;
        [JsonProperty] private string _PPline;
        [JsonProperty] private string _NPCreply;
        [JsonProperty] private CategoryType _categoryType;
        [JsonProperty] private bool _statBoost;
        /// <summary>
        /// Nested topics are serialized recursively with their own opted-in fields.
        /// </summary>
        [JsonProperty] private IList<ConversationTopic> _responses;

        #endregion

        #region Static Data

        public string subject
        {
            get { return _subject; }
        }

        /// <summary>
        /// Non-city topics have a null city here, so they fall back to the plain subject.
        /// </summary>
        public string displayName
        {
            get
            {
                if (city != null)
                {
                    return city.displayName;
                }
                return subject;
            }
        }

        public CategoryType categoryType
        {
            get { return _categoryType; }
        }

        public ICityInfo city
        {
            get
            {
                // The lookup runs again on every access. It relies on the subject being a key in
                // the shared cities table.
                return categoryType == CategoryType.City
                    ? GameResources.Static.mapData.cities[subject]
                    : null;
            }
        }

        public bool statBoost
        {
            get { return _statBoost; }
            private set { _statBoost = value; }
        }

        public string PPline
        {
            get { return _PPline; }
            private set { _PPline = value; }
        }

        public string NPCreply
        {
            get { return _NPCreply; }
            private set { _NPCreply = value; }
        }

        public IList<ConversationTopic> responses
        {
            get { return _responses; }
            private set { _responses = value; }
        }

        #endregion

        /// <summary>
        /// Json.NET uses this public parameterless constructor to create an instance before it
        /// fills the opted-in private fields.
        /// </summary>
        public ConversationTopic() { }

        private ConversationTopic(string subject, CategoryType categoryType)
        {
            _subject = subject;
            _categoryType = categoryType;
        }

        private bool isNPCRemark
        {
            get
            {
                return categoryType == CategoryType.NPCRemark || categoryType == CategoryType.NPCResponse;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is ConversationTopic)
            {
                return Equals((ConversationTopic) obj);
            }
            return false;
        }

        public bool Equals(ConversationTopic other)
        {
            // Compares generated keys rather than references. PPline, statBoost and responses do
            // not affect equality.
            return other.GenerateNameForComparison() == GenerateNameForComparison();
        }

        public override int GetHashCode()
        {
            return GenerateNameForComparison().GetHashCode();
        }

        private string GenerateNameForComparison()
        {
            // For example, a City topic with subject "Paris" and no reply gives "Paris" + "0" + ""
            // = "Paris0". A Goodbye topic "Bye" gives "Bye1".
            return _subject + ((int)_categoryType).ToString() + (_NPCreply ?? string.Empty);
        }
    }
}
