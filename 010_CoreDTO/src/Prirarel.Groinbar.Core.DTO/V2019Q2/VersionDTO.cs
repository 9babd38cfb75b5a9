/*
 * Data holder that pairs a required platform and version string with optional fields for the
 * latest version, two update flags and notes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class VersionDTO
    {
        [Required]
        public Platform Platform { get; set; }

        /// <summary>
        /// By default, [Required] also rejects an empty or whitespace-only version string.
        /// </summary>
        [Required]
        public string Version { get; set; }

        public string LatestVersion { get; set; }

        public bool RequiresUpdate { get; set; }

        public string Notes { get; set; }

        public bool ForceUpdate { get; set; }
    }
}
