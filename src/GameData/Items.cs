/*
 * Works out what the player carries and how much of each item set is available. Held items come
 * from checking every item in the resource data against the player's carried quantity. A set's
 * power is the fraction of its total size that is held, and BestItemSetForPurposeOnJourney uses
 * that power to pick the strongest usable set.
 */
using Game;
using GameResources.Items;
using GameResources.MapData;
using System.Collections.Generic;

namespace GameData
{
    public static class ItemsUtils
    {
        /// <summary>
        /// Adds up stats.size over the collection; an empty collection gives 0.
        /// </summary>
        public static int SumOfSizesOf(ICollection<IItem> items)
        {
            int size = 0;
            
            foreach (IItem currItem in items)
            {
				size += currItem.stats.size;
            }
            return size;
        }
    }

    public class Items : UnityEngine.MonoBehaviour, IItems
    {
        #region Constants
        private const float kMultiplierForIncompleteSet = 0.9f;
        #endregion Constants

        #region Public Methods
        public ICollection<IItem> allItems
        {
            get { return GameResources.Static.itemData.items.Values; }
        }
        
        /// <summary>
        /// Builds a new set on every read by asking the player for each item's quantity, so its
        /// cost grows with the total number of items.
        /// </summary>
        public ICollection<IItem> heldItems
        {
            get
            {
                ICollection<IItem> theHeldItems = new HashSet<IItem>();
                foreach(IItem item in allItems)
                {
                    if (CarriedQuantityOfItem(item) > 0)
                    {
                        theHeldItems.Add(item);
                    }
                }
                return theHeldItems;
            }
        }

        public int CarriedQuantityOfItem(IItem currItem)
        {
            return Game.Static.player.CarriedQuantityOfItem(currItem);
        }

        public ICollection<IItem> HeldItemsInItemSet(IItemSet itemSet)
        {
            return Game.Static.player.HeldItemsInItemSet(itemSet);
        }
        
        /// <summary>
        /// Keeps the set with the highest power among those valid for both the purpose and the
        /// journey; for Health the power is scaled by the set's scaleOfEffect. The comparison is
        /// strictly greater, so ties keep the earlier set, and a null result means no valid set had
        /// power above 0.
        /// </summary>
        public IItemSet BestItemSetForPurposeOnJourney(ItemPurpose purpose, IJourneyInfo journey)
        {
            IItemSet itemSet = null;
            float quantityOfPower = 0;
            ICollection<IItemSet> allSets = Static.gameData.resources.itemData.itemSets.Values;
            foreach (IItemSet otherSet in allSets)
            {
                if (otherSet.ValidForPurpose(purpose) && otherSet.ValidForJourneyAndPurpose(journey, purpose))
                {
                    float power = AvailablePowerOfItemSet(otherSet);
                    if (purpose == GameResources.Items.ItemPurpose.Health)
                    {
                        power *= otherSet.scaleOfEffect;
                    }
                    
                    if (power > quantityOfPower)
                    {
                        quantityOfPower = power;
                        itemSet = otherSet;
                    }
                }
            }
            return itemSet;
        }

        /// <summary>
        /// Held size over full size, cut by 10% for a partial set: holding items of size 3 out of a
        /// set of size 4 gives 0.75 * 0.9 = 0.675, a full set gives 1, and a null set gives 0.
        /// </summary>
        public float AvailablePowerOfItemSet(IItemSet itemSet)
        {
            float scoreForItemsHeld = 0f;

            if (itemSet != null)
            {
                float sizeOfHeldItems = (float)ItemUtils.SumOfSizesOf<IItem>(HeldItemsInItemSet(itemSet));
                float sizeOfFullSet = (float)ItemUtils.SumOfSizesOf<IItem>(itemSet.items);
                scoreForItemsHeld = sizeOfHeldItems / sizeOfFullSet;
            
                if (sizeOfFullSet != sizeOfHeldItems)
                {
                    scoreForItemsHeld *= kMultiplierForIncompleteSet;
                }
            }

            return scoreForItemsHeld;
        }
        #endregion Public Methods
    }
}
