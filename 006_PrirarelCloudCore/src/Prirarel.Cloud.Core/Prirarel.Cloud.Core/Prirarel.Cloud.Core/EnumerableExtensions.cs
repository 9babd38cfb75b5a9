/*
 * Splits a sequence lazily into consecutive lists of at most batchSize items, yielding each list
 * once the next item shows that it is full.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prirarel.Cloud.Core
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<List<T>> BatchBy<T>(this IEnumerable<T> enumerable, int batchSize)
        {

            using (var enumerator = enumerable.GetEnumerator())
            {
                List<T> batch = null;
                while (enumerator.MoveNext())
                {
                    if (batch == null)
                    {
                        batch = new List<T> { enumerator.Current };
                        continue;
                    }
                    if (batch.Count < batchSize)
                    {
                        batch.Add(enumerator.Current);
                        continue;
                    }
                    // For batchSize 2 and items 1 to 5, this yields [1,2] and [3,4] here, then [5]
                    // after the loop; a batchSize of zero or less gives one item per list.
                    yield return batch;
                    batch = new List<T> { enumerator.Current };
                }

                // Empty input never creates a batch, so nothing is yielded.
                if (batch?.Count > 0)
                {
                    yield return batch;
                }
            }
        }
    }
}
