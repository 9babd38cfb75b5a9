/*
 * A bindable row for an athlete list that pairs an athlete's id and names with the group it is
 * shown under. Both athlete source types map onto the same fields. The name getters fill gaps from
 * one another: when given and family names are both empty, they are split out of the full name,
 * and when the full name is missing it is joined from the parts.
 */
using System;
using System.Linq;
using Prism.Mvvm;
using Prirarel.Cloud.Team.Core.DTO;

namespace Prirarel.RalriVex.Core.Models
{
    public class AthleteListItem : BindableBase
    {
        public AthleteListItem()
        {
            GroupId = Guid.Empty;
            GroupName = string.Empty;
        }

        /// <summary>
        /// FullName can only be set by these constructors, because its setter is private, and it
        /// comes from the athlete's Name.
        /// </summary>
        public AthleteListItem(AthleteItem athlete, Guid groupId, string groupName)
        {
            Id = athlete.Id;
            FamilyName = athlete.FamilyName;
            GivenName = athlete.GivenName;
            FullName = athlete.Name;
            GroupId = groupId;
            GroupName = groupName;
        }

        public AthleteListItem(AthleteDetail athleteDetail, Guid groupId, string groupName)
        {
            Id = athleteDetail.Id;
            FamilyName = athleteDetail.FamilyName;
            GivenName = athleteDetail.GivenName;
            FullName = athleteDetail.Name;
            GroupId = groupId;
            GroupName = groupName;
        }

        private Guid groupId;
        public Guid GroupId
        {
            get => groupId;
            set => SetProperty(ref groupId, value);
        }

        private Guid id;
        public Guid Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        private string familyName;
        public string FamilyName
        {
            get
            {
                // This applies only when both stored parts are empty and a full name exists. The
                // last space-separated word is taken, so "Ana Maria Silva" gives "Silva". A
                // one-word name gives no derived family name, and the stored empty or null value
                // is returned.
                if (string.IsNullOrEmpty(familyName) && string.IsNullOrEmpty(givenName) &&
                    !string.IsNullOrEmpty(fullName))
                {
                    var splits = fullName.Split(' ');
                    if (splits.Length > 1)
                        return splits.LastOrDefault();
                }

                return familyName;
            }
            set => SetProperty(ref familyName, value);
        }

        private string fullName;
        public string FullName
        {
            // With no stored full name, the parts are joined with a space, so "Ana" and "Silva"
            // give "Ana Silva". string.Join treats null parts as empty, so two null parts give a
            // single space.
            get => fullName ?? string.Join(" ", GivenName, FamilyName);
            private set => SetProperty(ref fullName, value);
        }

        private string givenName;
        public string GivenName
        {
            get
            {
                // Uses the same condition as the family-name rule but takes the first word, so
                // "Ana Maria Silva" yields "Ana" and a one-word full name yields that word.
                if (string.IsNullOrEmpty(familyName) && string.IsNullOrEmpty(givenName) &&
                    !string.IsNullOrEmpty(fullName))
                {
                    var splits = fullName.Split(' ');
                    if (splits.Length > 0)
                        return splits.FirstOrDefault();
                }

                return givenName;
            }
            set => SetProperty(ref givenName, value);
        }

        private string groupName;
        public string GroupName
        {
            get => groupName;
            set => SetProperty(ref groupName, value);
        }
    }
}
