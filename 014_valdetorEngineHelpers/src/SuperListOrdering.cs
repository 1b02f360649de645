/*
 * Computes decimal sort keys for a user-ordered list, so an item can be placed first, last or
 * between two others without renumbering the rest. Every public method except CreateListItems
 * first runs CheckAndOrderItems, which rejects null input, duplicate keys and the decimal
 * extremes, and returns the keys in ascending order. Inserts pick a key near or halfway between
 * neighbours. ShouldListBeReset reports when gaps fall below MIN_FRACTION, so the caller can
 * renumber, for example with CreateListItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Helpers
{
    public class SuperListOrdering
    {
        /// <summary>
        /// The Item is larger than this value it will be re-ordered withe the reset_ order_decimal_values
        /// </summary>
        public const decimal MAX_LIST_ORDER = decimal.MaxValue;

        /// <summary>
        /// When the value is lower than this value we will reorder it.
        /// </summary>
        public const decimal MIN_LIST_ORDER = decimal.MinValue;

        /// <summary>
        /// The lowest order value, if we add a new value first.
        /// </summary>
        public const decimal LIST_FIRST = 0M;

        /// <summary>
        /// How much does every item increment
        /// </summary>
        public const decimal INCREMENT_ORDER = 10000M;

        /// <summary>
        /// The smallest fraction we allow in the order decimal.
        /// </summary>
        public const decimal MIN_FRACTION = 0.00000001M;

        /// <summary>
        /// One increment below the smallest key: [0, 10000] gives -10000. An empty list gives 0.
        /// </summary>
        public static decimal AddFirst(IEnumerable<decimal> items)
        {
            var finalItems = CheckAndOrderItems(items);
            if (finalItems.Length == 0) return 0;
            return finalItems[0] - INCREMENT_ORDER * 1;
        }

        /// <summary>
        /// One increment above the largest key: [0, 10000] gives 20000. An empty list gives 0.
        /// </summary>
        public static decimal AddLast(IEnumerable<decimal> items)
        {
            var finalItems = CheckAndOrderItems(items);
            if (finalItems.Length == 0) return 0;
            return (decimal)(finalItems[finalItems.Length - 1] + INCREMENT_ORDER * 1);
        }

        public static decimal InsertAfter(IEnumerable<decimal> items, decimal item)
        {
            var finalItems = CheckAndOrderItems(items);
            var pInd = finalItems.ToList().IndexOf(item);
            if (pInd == -1) throw new ArgumentException($"The item: {item} doesn't exist");
            if (pInd == finalItems.Length - 1) return AddLast(items);
            // If the neighbours are more than 1 apart, the key sits just below the next one: after
            // 0 in [0, 10000] gives 9999. Narrower gaps are halved: [0, 1] gives 0.5.
            if (finalItems[pInd + 1] - finalItems[pInd] > 1M) return finalItems[pInd + 1] - 1;
            else return (finalItems[pInd] + finalItems[pInd + 1]) / 2M;
        }

        public static decimal InsertBefore(IEnumerable<decimal> items, decimal item)
        {
            var finalItems = CheckAndOrderItems(items);
            var pInd = finalItems.ToList().IndexOf(item);
            if (pInd == -1) throw new ArgumentException($"The item: {item} doesn't exist");
            if (pInd == 0) return AddFirst(items);
            // This mirrors InsertAfter: before 10000 in [0, 10000] gives 1, and a gap of 1 or less
            // is halved.
            if (finalItems[pInd] - finalItems[pInd - 1] > 1M) return finalItems[pInd - 1] + 1;
            else return (finalItems[pInd] + finalItems[pInd - 1]) / 2M;
        }

        /// <summary>
        /// Spaced keys from LIST_FIRST: 3 gives [0, 10000, 20000].
        /// </summary>
        public static decimal[] CreateListItems(int numberOfItems)
        {
            decimal[] result = new decimal[numberOfItems];
            for (var i = 0; i < numberOfItems; i++)
            {
                result[i] = LIST_FIRST + INCREMENT_ORDER * i;
            }
            return result;
        }

        /// <summary>
        /// Invalid input returns true instead of throwing. Otherwise it is true when two adjacent
        /// keys are closer than MIN_FRACTION, which repeated halving eventually produces.
        /// </summary>
        public static bool ShouldListBeReset(IEnumerable<decimal> items)
        {
            decimal[] orderedItems;
            try
            {
                orderedItems = CheckAndOrderItems(items);
            }
            catch
            {
                return true;
            }

            if (orderedItems.Length < 2) return false;

            for (int i = 1; i < orderedItems.Length; i++)
            {
                if ((orderedItems[i] - orderedItems[i - 1]) < MIN_FRACTION) return true;
            }
            return false;
        }

        public static bool IsOrderItemsValid(IEnumerable<decimal> items)
        {
            try
            {
                CheckAndOrderItems(items);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Enumerates items several times, so a lazy sequence is evaluated again on each check.
        /// </summary>
        private static decimal[] CheckAndOrderItems(IEnumerable<decimal> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            if (!items.Any()) return items.ToArray();
            if (items.Any(p => p == MIN_LIST_ORDER)) throw new ArgumentException("This list should not have min values");
            if (items.Any(p => p == MAX_LIST_ORDER)) throw new ArgumentException("This list should not have max values");

            var maxCount = items.GroupBy(i => i).Select(grp => grp.Count()).Max();
            if (maxCount > 1) throw new ArgumentException("Two items with the same value is not allowed");

            return items.OrderBy(p => p).ToArray();
        }
    }
}
