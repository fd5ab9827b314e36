/*
 * Describes a named set of items loaded from JSON and answers whether the set serves a bribe or
 * health purpose, either in general or on a given journey. The constructor reads display text, the
 * two purpose flags and the optional boost blocks. Only after that does it ask the owning ItemData
 * for the member items, passing the set itself. The journey check compares the journey's tags with
 * the condition list chosen by the purpose.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameData;
using GameResources.MapData;
using Newtonsoft.Json.Linq;

namespace GameResources.Items {
    public class ItemSet : IItemSet {
        private ItemData _owner;
        private string _name;
        private string _displayName;
        private string _descriptionOfSet;
        private ReadOnlyCollection<IItem> _items;
        private bool _doesAffectHealth;
        private bool _doesAffectBribe;
        private List<string> _bribeConditions;
        private List<string> _healthConditions;
        private int _scaleOfHealthEffect;


        public ItemSet(ItemData owner, string name, JToken itemSetData) {
            _owner = owner;
            _name = name;
            _displayName = itemSetData.ChildAsObject<string>("setDisplayName");
            _descriptionOfSet = itemSetData.ChildAsObject<string>("descriptionOfSet");
            _doesAffectHealth = itemSetData.ChildAsObject<bool>("effectHealth");
            _doesAffectBribe = itemSetData.ChildAsObject<bool>("effectBribes");

            // Both boost blocks are optional. When one is absent its condition list stays null,
            // which the primary-condition getters and ValidForJourneyAndPurpose read as having no
            // condition.
            JToken bribeBoost = itemSetData["bribeBoostOnJourneys"];
            if (bribeBoost != null) {
                _bribeConditions = bribeBoost.ChildAsObject<List<string>>("condition");
            }

            JToken healthBoost = itemSetData["healthBoostOnJourneys"];
            if (healthBoost != null) {
                _healthConditions = healthBoost.ChildAsObject<List<string>>("condition");
                _scaleOfHealthEffect = healthBoost.ChildAsObject<int>("scaleOfEffect");
            }

            _items = owner.FindItemsInSet(this).AsReadOnly();
        }



        public IItemData owner {
            get { return _owner; }
        }

        public string name {
            get { return _name; }
        }

        public string displayName {
            get { return _displayName; }
        }

        public ReadOnlyCollection<IItem> items {
            get { return _items; }
        }

        public string descriptionOfSet {
            get { return _descriptionOfSet; }
        }

        public string conditionWithPrimaryBribeEffect {
            // Gives the first listed bribe condition, or null when the JSON had no bribe boost
            // block.
            get { return _bribeConditions != null ? _bribeConditions[0] : null; }
        }

        public string conditionWithPrimaryHealthEffect {
            get { return _healthConditions != null ? _healthConditions[0] : null; }
        }

        public int scaleOfEffect {
            get { return _scaleOfHealthEffect; }
        }

        /// <summary>
        /// True when at least one journey tag appears in the purpose's condition list. For example,
        /// tags {sea, night} with conditions {night} give true. A purpose other than Bribe or
        /// Health, or a missing list, gives false.
        /// </summary>
        public bool ValidForJourneyAndPurpose(IJourneyInfo journey, ItemPurpose purpose) {
            HashSet<string> journeyConditions = new HashSet<string>(journey.info.tags);
            List<string> itemSetConditions = null;
            if (purpose == ItemPurpose.Bribe) {
                itemSetConditions = _bribeConditions;
            } else if (purpose == ItemPurpose.Health) {
                itemSetConditions = _healthConditions;
            }
            if (itemSetConditions == null) {
                return false;
            }

            // The tag set is a new copy, so intersecting it in place leaves the journey's own tags
            // untouched.
            journeyConditions.IntersectWith(itemSetConditions);
            return journeyConditions.Count > 0;
        }

        /// <summary>
        /// Depends only on the JSON flags, not on whether any condition list exists.
        /// </summary>
        public bool ValidForPurpose(ItemPurpose purpose) {
            if (purpose == ItemPurpose.Health) {
                return _doesAffectHealth;
            } else if (purpose == ItemPurpose.Bribe) {
                return _doesAffectBribe;
            }
            return false;
        }
    }
}
