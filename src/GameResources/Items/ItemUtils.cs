/*
 * Adds up stats.size for each item in a collection. An empty collection gives 0.
 */
using System.Collections.Generic;

namespace GameResources.Items {
    public static class ItemUtils {
        public static int SumOfSizesOf<ItemT>(ICollection<ItemT> items) where ItemT : IItem {
            int sum = 0;
            foreach (IItem item in items) {
                sum += item.stats.size;
            }
            return sum;
        }
    }
}
