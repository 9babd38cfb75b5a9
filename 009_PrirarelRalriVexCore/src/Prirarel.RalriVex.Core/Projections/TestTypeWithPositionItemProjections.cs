using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Projections
{
    public static class TestTypeWithPositionItemProjections
    {
        static DistinctItemComparer DistinctItemComparerValue = new DistinctItemComparer();

        /// <summary>
        /// Two items are equal when both the test type id and the position id match. The hash XORs
        /// the same two fields so that equal items hash alike.
        /// </summary>
        private class DistinctItemComparer : IEqualityComparer<FlattenedTestTypeWithPositionItem>
        {
            public bool Equals(FlattenedTestTypeWithPositionItem x, FlattenedTestTypeWithPositionItem y)
            {
                return x.Id == y.Id && x.TestPositionId == y.TestPositionId;
            }

            public int GetHashCode(FlattenedTestTypeWithPositionItem obj)
            {
                return obj.Id.GetHashCode() ^ obj.TestPositionId.GetHashCode();
            }
        }

        /// <summary>
        /// Flattens the test types into one item per test position. When dummy positions are requested, positionless
        /// items are added for test types without positions and for non default test type ids that lack a positionless item.
        /// </summary>
        /// <param name="items">Test types with their positions.</param>
        /// <param name="exerciseConfigFinder">Optional finder used to ensure the exercise configs of each item.</param>
        /// <param name="addDummyPositions">Whether positionless items are added.</param>
        /// <returns>The flattened items ordered by name and position name, or null if there are no items.</returns>
        public static IReadOnlyCollection<FlattenedTestTypeWithPositionItem> FlattenTestTypeWithPosition(this IEnumerable<TestTypeWithPositionItem> items, IGroinBarExerciseConfigFinder exerciseConfigFinder, bool addDummyPositions)
        {
            // Empty or null input gives null, not an empty collection.
            if (items == null || !items.Any())
            {
                return null;
            }

            List<FlattenedTestTypeWithPositionItem> results = new List<FlattenedTestTypeWithPositionItem>();

            //We add these here so we can check if a postionless test type query should be added for missing ids
            results.AddRange(items.SelectMany(tt => tt.TestPositions?.Any() == true ? tt.TestPositions.Select(tp => new FlattenedTestTypeWithPositionItem(tt, tp)) : (addDummyPositions ? new List<FlattenedTestTypeWithPositionItem>(1) { new FlattenedTestTypeWithPositionItem(tt, null) } : Enumerable.Empty<FlattenedTestTypeWithPositionItem>())).Distinct(DistinctItemComparerValue));

            // The Distinct above covers only the first batch. The ids are copied with ToList
            // before the loop, because adding to results while enumerating it would throw. Default
            // groin bar test type ids are skipped unless they are dyno or custom ids. An id
            // already having a Guid.Empty position item gets no second one.
            if (addDummyPositions)
            {
                //Add positionless items for test type ids that are missing them
                foreach (Guid uid in results.Select(r => r.Id).Distinct().Where(id => (!id.IsDefaultGroinBarTestTypeId() || id.IsDynoTestId() || id.IsCustomGroinBarTestId()) && !results.Any(r => r.Id == id && r.TestPositionId == Guid.Empty)).ToList())
                {
                    // The positionless copy is built from the first flattened item with that id.
                    results.Add(new FlattenedTestTypeWithPositionItem(new TestTypeItem(results.FirstOrDefault(r => r.Id == uid)), null));
                }
            }

            // OrderBy is stable, so ties keep their insertion order.
            var ret = results.OrderBy(x => x.Name).ThenBy(x => x.TestPositionName).ToList();

            // Configs are ensured after sorting; without a finder this step is skipped.
            if(exerciseConfigFinder != null)
            {
                foreach(var item in ret)
                {
                    item.EnsureExerciseConfigs(exerciseConfigFinder);
                }
            }

            return ret.AsReadOnly();
        }
    }
}
