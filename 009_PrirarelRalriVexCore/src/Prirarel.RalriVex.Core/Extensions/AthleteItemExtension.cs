using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class AthleteItemExtension
    {
        /// <summary>
        /// Gets the athlete as an item of the athlete list without a group.
        /// </summary>
        public static AthleteListItem ToAthleteListItem(this AthleteItem athlete)
        {
            return new AthleteListItem(athlete, Guid.Empty, string.Empty);
        }

        /// <summary>
        /// Gets the athlete as an item of the athlete list under each of its groups (without a group where it is in none).
        /// </summary>
        public static IEnumerable<AthleteListItem> ToAthleteListItems(this AthleteItem athlete, IReadOnlyDictionary<Guid, AthleteGroupItem> groups)
        {
            var items = (athlete.AthleteGroups ?? Enumerable.Empty<Guid>())
                .Where(groups.ContainsKey)
                .Select(id => new AthleteListItem(athlete, id, groups[id].Name))
                .ToList();

            return items.Any() ? items : new List<AthleteListItem> { athlete.ToAthleteListItem() };
        }
    }
}
