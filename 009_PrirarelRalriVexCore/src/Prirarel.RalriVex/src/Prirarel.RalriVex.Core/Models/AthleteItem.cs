/*
 * Bindable athlete record whose name properties derive from each other. A stored full name is
 * split into given and family names when both parts are empty, and the full name is built from the
 * parts when none is stored. Setting either part clears the stored full name, so Name is
 * recomputed. An empty Guid is never kept as the id; a new one replaces it. Change notifications
 * come from Prism's SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace Prirarel.RalriVex.Core.Models
{
    public class AthleteItem : BindableBase
    {
        private System.Guid id = Guid.Empty;
        /// <summary>
        /// An explicit full name; null means Name is composed from the parts.
        /// </summary>
        private string name = null;
        private string givenName = null;
        private string familyName = null;
        private IEnumerable<Guid> athleteGroups = null;

        /// <summary>
        /// Default construction goes through the main constructor, so Id gets a freshly generated
        /// Guid rather than Guid.Empty.
        /// </summary>
        public AthleteItem() : this(Guid.Empty, null, null, null)
        {
        }

        public AthleteItem(Guid id, string givenName, string familyName, IEnumerable<Guid> athleteGroups, string name = null)
        {
            Id = id;
            GivenName = givenName;
            FamilyName = familyName;
            AthleteGroups = athleteGroups;
            // The field is written after the parts, because changing GivenName or FamilyName
            // clears the stored name; writing it last keeps the supplied full name.
            this.name = name;
        }

        /// <summary>
        /// Reads the raw name field rather than Name, so a composed name is not frozen into the
        /// copy; the group sequence reference is shared, not copied.
        /// </summary>
        public AthleteItem(AthleteItem athlete) : this(athlete.Id, athlete.GivenName, athlete.FamilyName, athlete.AthleteGroups, athlete.name)
        {

        }

        public AthleteItem(AthleteDetail athlete) : this(athlete.Id, athlete.GivenName, athlete.FamilyName, athlete.AthleteGroups, athlete.Name)
        {

        }

        public Guid Id
        {
            get => this.id;
            set
            {
                // An empty Guid is swapped for a new one; for example, new AthleteItem() gets a
                // random id, so Id never holds Guid.Empty.
                if (value == Guid.Empty)
                {
                    SetProperty(ref this.id, Guid.NewGuid());
                }
                else
                {
                    SetProperty(ref this.id, value);
                }
            }
        }

        /// <summary>
        /// Athlete name
        /// </summary>
        public string Name
        {
            // Falls back to joining the parts with a space; string.Join treats null as empty, so
            // given "Ana" with a null family name gives "Ana ".
            get => this.name ?? string.Join(" ", GivenName, FamilyName);
            private set => SetProperty(ref this.name, value);
        }

        /// <summary>
        /// Athlete Given (aka First) name
        /// </summary>
        public string GivenName
        {
            get
            {
                // Splits the stored full name only when both parts are empty; for example, the
                // name "Jo Van Dyke" yields the given name "Jo".
                if (string.IsNullOrEmpty(this.familyName) && string.IsNullOrEmpty(this.givenName) && !string.IsNullOrEmpty(this.name))
                {
                    var nameParts = this.name.Split(' ');
                    if (nameParts.Length > 0)
                    {
                        return nameParts.FirstOrDefault();
                    }
                }

                return this.givenName;
            }
            set
            {
                SetProperty(ref this.givenName, value, () =>
                {
                    // Clearing the stored name makes Name recompute from the parts; SetProperty
                    // runs this only when the value actually changes.
                    this.Name = null;
                });
            }
        }

        /// <summary>
        /// Athlete Family (aka Last) name
        /// </summary>
        public string FamilyName
        {
            get
            {
                if (string.IsNullOrEmpty(this.familyName) && string.IsNullOrEmpty(this.givenName) && !string.IsNullOrEmpty(this.name))
                {
                    var nameParts = this.name.Split(' ');
                    // Needs at least two words: "Jo Van Dyke" yields "Dyke", so middle words
                    // belong to neither part, and a single word such as "Jo" falls through to the
                    // empty stored family name.
                    if (nameParts.Length > 1)
                    {
                        return nameParts.LastOrDefault();
                    }
                }

                return this.familyName;
            }
            set
            {
                SetProperty(ref this.familyName, value, () =>
                {
                    this.Name = null;
                });
            }
        }

        /// <summary>
        /// Athlete Group ids
        /// </summary>
        public IEnumerable<Guid> AthleteGroups
        {
            get => this.athleteGroups;
            set => SetProperty(ref this.athleteGroups, value);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
