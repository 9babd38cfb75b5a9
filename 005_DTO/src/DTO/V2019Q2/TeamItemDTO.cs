namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Prirarel.Cloud.Core.Models;
    using Prirarel.Cloud.Core.Models.Models;
    using Prirarel.Cloud.Team.Core.DTO.Enums;

    /// <summary>
    /// Team DTO 
    /// </summary>
    public class TeamItemDTO
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use metric system].
        /// </summary>
        /// <value>
        ///   true if [use metric system]; otherwise, false.
        /// </value>
        public bool UseMetricSystem { get; set; }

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
        public AzureRegion DefaultRegion { get; set; }

        /// <summary>
        /// Gets or sets the brand used by the account.
        /// </summary>
        /// <value>
        /// The brand.
        /// </value>
        public PRIRARELBrand Brand { get; set; }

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
        /// Gets or sets a value indicating whether [mapping enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [mapping enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? MappingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [categories enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [categories enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? CategoriesEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [team report enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [team report enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? TeamReportEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [most recent profile enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [most recent profile enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? MostRecentProfileEnabled { get; set; }

        /// <summary>
        /// Gets or sets the data region.
        /// </summary>
        public DataRegion? DataRegion { get; set; }

        /// <summary>
        /// Technologies supported by team account.
        /// </summary>
        public TechnologyType[] Technologies { get; set; } = new TechnologyType[] { };
    }
}
