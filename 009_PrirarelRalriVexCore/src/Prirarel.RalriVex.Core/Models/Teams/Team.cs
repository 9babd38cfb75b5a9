using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.Cloud.Core.Models.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class Team
    {
        public Team() { }

        public Team(Guid id, string name, bool useMetricSystem, string logoUri, AzureRegion defaultRegion, string dataRegion, string foundDataRegion, PRIRARELBrand brand) : this()
        {
            Id = id;
            Name = name;
            UseMetricSystem = useMetricSystem;
            LogoUri = logoUri;
            DefaultRegion = defaultRegion;
            DataRegion = dataRegion;
            FoundDataRegion = foundDataRegion;
            Brand = brand;
        }

        protected Team(Team team) : this(team.Id, team.Name, team.UseMetricSystem, team.LogoUri, team.DefaultRegion,
            team.DataRegion, team.FoundDataRegion, team.Brand)
        {
        }

        [Required]
        public Guid Id { get; set; }


        [JsonProperty]
        public string LogoUri { get; private set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public bool UseMetricSystem { get; set; }

        [Required]
        public AzureRegion DefaultRegion { get; set; }

        /// <summary>
        /// This is the primary region code that the team is set to for writing data.
        /// </summary>
        public string DataRegion { get; set; }

        /// <summary>
        /// This is used to check if the team was found in the secondary region code.
        /// </summary>
        public string FoundDataRegion { get; set; }


        [JsonIgnore]
        public string RegionCode => RegionExtensions.GetRegionCode(DataRegion, DefaultRegion);

        /// <summary>
        /// This is a derived property based on reading the data region name from the auth 
        /// service and comparing it to what the RegionCode property returns.
        /// </summary>
        [JsonIgnore]
        public bool IsWrongRegion => FoundDataRegion.ToRegionCode() != RegionCode;

        [Required]
        public PRIRARELBrand Brand { get; set; }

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

            Team team = obj as Team;
            return team != null &&
                   Id == team.Id &&
                   Name == team.Name &&
                   Brand == team.Brand &&
                   DefaultRegion == team.DefaultRegion &&
                   LogoUri == team.LogoUri &&
                   UseMetricSystem == team.UseMetricSystem;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public TeamRegion ToTeamRegion()
        {
            return new TeamRegion(Id, RegionCode);
        }
    }
}
