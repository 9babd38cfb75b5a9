using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Team.Core.DTO.V2021Q3
{
    using System.ComponentModel.DataAnnotations;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Enums;
    using Prirarel.Cloud.Core.Models.Models;
    using Prirarel.Cloud.Team.Core.DTO.V2019Q2;

    /// <summary>
    /// The team dto.
    /// </summary>
    public class TeamDto
    {
        /// <summary>
        /// Gets or sets the address line 1.
        /// </summary>
        public string AddressLine1 { get; set; }

        /// <summary>
        /// Gets or sets the address line 2.
        /// </summary>
        public string AddressLine2 { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>
        /// The country.
        /// </value>
        [Required]
        public Country Country { get; set; }

        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        [Required]
        public Language DefaultLanguage { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        [Required]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the league.
        /// </summary>
        [Required]
        public string League { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the postal code.
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the sport.
        /// </summary>
        [Required]
        public Sport Sport { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use metric system].
        /// </summary>
        /// <value>
        ///   true if [use metric system]; otherwise, false.
        /// </value>
        [Required]
        public bool UseMetricSystem { get; set; }

        /// <summary>
        /// Gets or sets the date format.
        /// </summary>
        /// <value>
        /// The date format.
        /// </value>
        [Required]
        public string DateFormat { get; set; }

        /// <summary>
        /// Gets the logo uri.
        /// </summary>
        /// <value>
        /// The logo uri.
        /// </value>
        public string LogoUri
        {
            get
            {
                return $"https://media.teamportal.example/logos/{Id}.jpg";
            }
        }

        /// <summary>
        /// Gets or sets the Azure default region.
        /// </summary>
        /// <value>
        /// The region.
        /// </value>
        [Required]
        public AzureRegion DefaultRegion { get; set; }

        /// <summary>
        /// Gets or sets the brand used by the account.
        /// </summary>
        /// <value>
        /// The brand.
        /// </value>
        [Required]
        public PRIRARELBrand Brand { get; set; }

        /// <summary>
        /// Gets or sets the legacy identifier.
        /// </summary>
        /// <value>
        /// The legacy identifier.
        /// </value>
        public int LegacyId { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether categories are automatically assigned based on athlete attributes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automated categories are enabled; otherwise, <c>false</c>.
        /// </value>
        public bool? CategoriesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the time that the automapper was last run.
        /// </summary>
        /// <value>
        /// The automapper run.
        /// </value>
        public DateTime? AutomapperRun { get; set; }

        /// <summary>
        /// The are athletes automatically mapped to existing protocols.
        /// </summary>
        /// <value>
        ///   <c>true</c> if athletes are mapped to existing protocols; otherwise, <c>false</c>.
        /// </value>
        public bool? MappingEnabled { get; set; }

        /// <summary>
        /// Technologies supported by team account.
        /// </summary>
        public TechnologyType[] Technologies { get; set; }

        /// <summary>
        /// Gets or sets the Categories.
        /// A team can belong to 0 to n categories.
        /// </summary>
        /// <value>
        /// The Categories.
        /// </value>
        public TeamCategoryType[] Categories { get; set; }

        /// <summary>
        /// Gets or sets the Subregion.
        /// </summary>
        /// <value>
        /// The Subregion.
        /// </value>
        public SubregionType? Subregion { get; set; }

        /// <summary>
        /// Gets or sets the organizations phone number.
        /// </summary>
        [MaxLength(25)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [team report enabled]
        /// </summary>
        public bool? TeamReportEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the team is included in norms reporting.
        /// </summary>
        public bool? IncludedInNormsReporting { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [most recent profile enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [most recent profile enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? MostRecentProfileEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the team has global athletes enabled
        /// </summary>
        public bool? GlobalTenantEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the default interface mode for team
        /// </summary>
        public Prirarel.Cloud.Core.Models.InterfaceMode? InterfaceMode { get; set; }

        /// <summary>
        /// Gets or sets the C number of the team
        /// </summary>
        public string CNumber { get; set; }

        /// <summary>
        /// Gets or sets the data region.
        /// </summary>
        public DataRegion? DataRegion { get; set; }
    }
}
