/*
 * Extends the team model with address, locale, sport and legacy-identifier details. It also adds
 * copy constructors, a field-by-field equality check and a conversion back to the base Team shape.
 * The full constructor passes the shared team fields to the base constructor and assigns the rest
 * itself. The TeamInfo copy constructor routes through it, while the Team-based constructor copies
 * only the base fields and leaves the added properties at their defaults.
 */
using System;
using Prirarel.Cloud.Core.Models.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class TeamInfo : Team
    {
        public TeamInfo() { }

        /// <summary>
        /// Copies by reading every public property of the source, so a null argument throws
        /// NullReferenceException at the first read.
        /// </summary>
        public TeamInfo(TeamInfo teamInfo) : this(teamInfo.Id, teamInfo.Name, teamInfo.UseMetricSystem, teamInfo.LogoUri, teamInfo.DefaultRegion, teamInfo.DataRegion, teamInfo.FoundDataRegion, 
            teamInfo.Brand, teamInfo.LegacyId, teamInfo.AddressLine1, teamInfo.AddressLine2, teamInfo.City, teamInfo.State, teamInfo.Country, teamInfo.PostalCode, teamInfo.Sport, teamInfo.League,
            teamInfo.DefaultLanguage, teamInfo.DateFormat) { }

        public TeamInfo(Guid id, string name, bool useMetricSystem, string logoUri, AzureRegion defaultRegion, 
            string dataRegion, string foundDataRegion, PRIRARELBrand brand, int legacyId, string addressLine1, 
            string addressLine2, string city, string state, Country? country, string postalCode, Sport? sport, string league, Language? defaultLanguage, string dateFormat) : base(id, name, useMetricSystem, logoUri, defaultRegion, dataRegion, foundDataRegion, brand)
        {
            AddressLine1 = addressLine1;
            AddressLine2 = addressLine2;
            City = city;
            Country = country;
            DateFormat = dateFormat;
            DefaultLanguage = defaultLanguage;
            League = league;
            LegacyId = legacyId;
            PostalCode = postalCode;
            Sport = sport;
            State = state;
        }

        /// <summary>
        /// Only the base team fields are copied. LegacyId stays 0, and the nullable and string
        /// properties stay null.
        /// </summary>
        public TeamInfo(Team team) : base(team) { }

        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public Country? Country { get; set; }
        public string DateFormat { get; set; }
        public Language? DefaultLanguage { get; set; }
        public string League { get; set; }
        public int LegacyId { get; set; }
        public string PostalCode { get; set; }
        public Sport? Sport { get; set; }
        public string State { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // For another TeamInfo, the base comparison (Id, Name, Brand, DefaultRegion, LogoUri,
            // UseMetricSystem) must hold, and then every added property must match. DataRegion and
            // FoundDataRegion are compared at neither level.
            if (obj is TeamInfo teamInfo)
            {
                return base.Equals(teamInfo) &&
                       AddressLine1 == teamInfo.AddressLine1 &&
                       AddressLine2 == teamInfo.AddressLine2 &&
                       City == teamInfo.City &&
                       Country == teamInfo.Country &&
                       DateFormat == teamInfo.DateFormat &&
                       DefaultLanguage == teamInfo.DefaultLanguage &&
                       League == teamInfo.League &&
                       LegacyId == teamInfo.LegacyId &&
                       PostalCode == teamInfo.PostalCode &&
                       Sport == teamInfo.Sport &&
                       State == teamInfo.State;
            }

            // A plain Team falls through to the base check, so teamInfo.Equals(team) is true when
            // the shared fields match, even though the added properties are ignored.
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashing by Id alone stays consistent with Equals, since equal objects must share an Id.
        /// Objects that differ only in the added fields share a hash but still compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Present the current instance of a TeamInfo class as a Team class by stripping out the legacy properties.
        /// </summary>
        /// <returns>Team Class</returns>
        public Team ToTeam()
        {
            return new Team(Id, Name, UseMetricSystem, LogoUri, DefaultRegion, DataRegion, FoundDataRegion, Brand);
        }
    }
}
