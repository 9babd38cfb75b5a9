/*
 * Provides sequence helpers: an order-insensitive equality test that counts occurrences, pickers
 * that return the item with the smallest or largest selected key, searches that find items whose
 * selected key equals given values and return their indexes or the slice between them, and
 * fallbacks for the maximum and average of null or empty input. The methods share no state and can
 * be called in any order. Most copy the source with ToList or walk it more than once, so a lazy
 * source is enumerated again on each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class ListExtension
    {
        /// <summary>
        /// Compares the elements of two lists, regardless of their positions in each list.
        /// <see href="https://stackoverflow.com/a/72447616"/>
        ///
        /// </summary>
        /// <typeparam name="T">type of elements within lists</typeparam>
        /// <param name="a">list A</param>
        /// <param name="b">list B</param>
        /// <returns></returns>
        public static bool UnorderedEqual<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            // 1. Get the Count of both lists and if not equal, return false.
            var alen = a?.Count() ?? 0;
            // A null sequence counts as length zero, so null and empty inputs compare equal: both
            // pass this check, the tally stays empty and the method returns true.
            var blen = b?.Count() ?? 0;
            if (alen != blen)
            {
                return false;
            }

            // 2. Count each number with anonymous variables.
            //    for example   table_a [1, 3, 3] a_count_table (1=1), (3=2)
            //                  table_b [3, 1, 3] b_count_table (1=1), (3=2)
            var count_table = new Dictionary<T, int>();
            if (a != null && a.Any())
            {
                foreach (var num in a)
                {
                    // Elements are matched by the dictionary's default equality comparer for T, so
                    // equal values, not only the same instance, share one tally.
                    if (count_table.TryGetValue(num, out var val))
                    {
                        count_table[num] = val + 1; // add
                    }
                    else
                    {
                        count_table.Add(num, 1);
                    }
                }
            }

            if (b != null && b.Any())
            {
                foreach (var num in b)
                {
                    if (count_table.TryGetValue(num, out var val))
                    {
                        // A tally already at zero means b holds more copies of this value than a;
                        // for a [1, 3, 3] and b [3, 3, 3] the third 3 lands here and returns
                        // false.
                        if (val == 0)
                        {
                            return false;
                        }

                        count_table[num] = val - 1; // minus
                    }
                    else
                    {
                        // A value in b that never appeared in a ends the check at once.
                        return false;
                    }
                }
            }

            // 3. Check that the number of values in the table counter is all 0.
            foreach (var m in count_table.Values)
            {
                // A remaining nonzero tally means a held copies of a value that b did not match.
                if (m != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// returns the object with the minimal element meeting the criteria of the IComparable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static T MinObject<T, T2>(this IEnumerable<T> source, Func<T, T2> selector) where T2 : IComparable<T2>
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The flag, not the value of result, marks whether any item was seen, because
            // default(T2) may be a valid key and cannot signal emptiness.
            var first = true;
            var obj = default(T);
            var result = default(T2);

            foreach (var item in source)
            {
                if (first)
                {
                    obj = item;
                    // The selector runs once per item, and the first item seeds the running
                    // minimum.
                    result = selector(obj);
                    first = false;
                }
                else
                {
                    var tmp = selector(item);

                    // Only a strictly smaller key replaces the current choice, so ties keep the
                    // earliest item: keys [2, 1, 1] return the item at index 1.
                    if (tmp.CompareTo(result) < 0)
                    {
                        result = tmp;
                        obj = item;
                    }
                }
            }

            if (first)
            {
                // An empty source throws here rather than returning default(T).
                throw new InvalidOperationException("Sequence is empty.");
            }

            return obj;
        }

        /// <summary>
        /// returns the object with the maximal element meeting the criteria of the IComparable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static T MaxObject<T, T2>(this IEnumerable<T> source, Func<T, T2> selector) where T2 : IComparable<T2>
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var first = true;
            var obj = default(T);
            var result = default(T2);

            foreach (var item in source)
            {
                if (first)
                {
                    obj = item;
                    result = selector(obj);
                    first = false;
                }
                else
                {
                    var tmp = selector(item);

                    // Only a strictly greater key wins, so the earliest maximum is kept: keys [5,
                    // 7, 7] return the item at index 1. An empty source throws below, as in
                    // MinObject.
                    if (tmp.CompareTo(result) > 0)
                    {
                        result = tmp;
                        obj = item;
                    }
                }
            }

            if (first)
            {
                throw new InvalidOperationException("Sequence is empty.");
            }

            return obj;
        }

        public static List<T> GetRange<T, T2>(
            this IEnumerable<T> source,
            T2 start, T2 end, Func<T, T2> selector)
            where T2 : IComparable<T2>
        {
            // The source is copied once so it can be both scanned and sliced; null or empty input
            // yields null rather than an empty list.
            var list = source?.ToList();
            if (list is null || !list.Any())
            {
                return null;
            }

            var startIndex = -1;
            var endIndex = -1;
            var i = 0;
            foreach (var item in list)
            {
                // Until start is found only start is tested, and afterwards only end is, so the
                // end match must come after the start item; if start and end are equal, the start
                // item itself is not taken as the end and a later occurrence is needed.
                if (startIndex < 0)
                {
                    if (start.Equals(selector(item)))
                    {
                        startIndex = i;
                    }
                }
                else if (end.Equals(selector(item)))
                {
                    endIndex = i;
                    // Breaking before the increment leaves i on the end index, so only the first
                    // end after the start counts.
                    break;
                }

                i++;
            }

            // Both bounds are inclusive: keys [x, s, y, e, e] with start s and end e give indexes
            // 1 and 3 and a three-item slice. A missing bound returns null.
            return startIndex >= 0 && endIndex >= 0 ? list.GetRange(startIndex, endIndex - startIndex + 1) : null;
        }

        public static List<T> GetRange<T, T2>(
            this IEnumerable<T> source,
            T2 end, Func<T, T2> selector)
            where T2 : IComparable<T2>
        {
            var list = source?.ToList();
            if (list is null || !list.Any())
            {
                return null;
            }

            var endIndex = -1;
            var i = 0;
            foreach (var item in list)
            {
                if (end.Equals(selector(item)))
                {
                    endIndex = i;
                    break;
                }
                i++;
            }

            // Returns the prefix up to and including the first item whose key equals end: keys [x,
            // y, e, e] give the first three items, and no match returns null.
            return endIndex >= 0 ? list.GetRange(0, endIndex + 1) : null;
        }

        public static bool GetStartEndIndex<T, T2>(
            this IEnumerable<T> source,
            T2 start, T2 end, Func<T, T2> selector, out int startIndex, out int endIndex)
            where T2 : IComparable<T2>
        {
            // Both outputs are set to -1 before any return, so callers get -1 for a bound that was
            // not found.
            startIndex = -1;
            endIndex = -1;
            var list = source?.ToList();
            if (list is null || !list.Any())
            {
                return false;
            }

            var i = 0;
            foreach (var item in list)
            {
                if (startIndex < 0)
                {
                    if (start.Equals(selector(item)))
                    {
                        startIndex = i;
                    }
                }
                else if (end.Equals(selector(item)))
                {
                    endIndex = i;
                    break;
                }

                i++;
            }

            // Uses the same start-then-end search as GetRange; startIndex can be set while the
            // method still returns false because no end followed it.
            return startIndex >= 0 && endIndex >= 0;
        }

        public static bool GetEndIndex<T, T2>(
            this IEnumerable<T> source,
            T2 end, Func<T, T2> selector, out int endIndex)
            where T2 : IComparable<T2>
        {
            endIndex = -1;
            var list = source?.ToList();
            if (list is null || !list.Any())
            {
                return false;
            }

            var i = 0;
            foreach (var item in list)
            {
                if (end.Equals(selector(item)))
                {
                    endIndex = i;
                    break;
                }
                i++;
            }

            // endIndex is the first position whose key equals end, or -1 when none matches or the
            // source is null or empty.
            return endIndex >= 0;
        }

        // Not an extension method: System.Linq has one of the same name and signature since .NET 6
        public static IEnumerable<T> DistinctBy<T, TKey>(IEnumerable<T> items, Func<T, TKey> property)
        {
            var general = new GenericPropertyComparer<T, TKey>(property);
            // Distinct keeps the first item of each group the comparer treats as equal, and runs
            // lazily when the result is enumerated.
            return items.Distinct(general);
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var hashSet = new HashSet<T>();
            foreach (var element in source)
            {
                // Add ignores values already in the set, so duplicates collapse to one entry.
                hashSet.Add(element);
            }

            return hashSet;
        }

        public static T MaxOrValue<T>(this IEnumerable<T> source, T value)
        {
            // The Any check returns value for null or empty input, where Max would throw for
            // non-nullable element types; for example an empty list with value 0 gives 0. A
            // non-empty source is enumerated twice.
            return source != null && source.Any() ? source.Max() : value;
        }

        public static double AverageOrValue<T>(this IEnumerable<T> source, Func<T, double> selector, double value)
        {
            // Average throws on an empty sequence, so null or empty input returns value instead;
            // otherwise the selector runs on each item.
            return source != null && source.Any() ? source.Average(selector) : value;
        }
    }
}
