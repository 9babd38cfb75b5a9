namespace Prirarel.Cloud.Team.Core.DTO.V2021Q1
{
    using System.ComponentModel.DataAnnotations;
    using Prirarel.Cloud.Core.Models;
    using Prirarel.Cloud.Team.Core.DTO.V2019Q2;

    /// <summary>
    /// The team settings dto.
    /// </summary>
    public class TeamSettingsDto
    {
        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        [Required]
        public Language DefaultLanguage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use metric system].
        /// </summary>
        [Required]
        public bool UseMetricSystem { get; set; }

        /// <summary>
        /// Gets or sets the date format.
        /// </summary>
        [Required]
        public string DateFormat { get; set; }

        /// <summary>
        /// Gets or sets the interface mode.
        /// </summary>
        public InterfaceMode? InterfaceMode { get; set; }
    }
}
