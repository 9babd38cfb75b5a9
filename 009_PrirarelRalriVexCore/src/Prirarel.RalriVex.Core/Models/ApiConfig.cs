/*
 * Plain data holders for the API configuration: a version number and an array of regions, each
 * with a code, a name and the base addresses of six APIs (teams, permissions, cloud, athletes,
 * Nordbord, Groinbar).
 */
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class ApiConfig
    {
        public int Version { get; set; }

        public ApiRegionConfig[] Regions { get; set; }
    }

    public class ApiRegionConfig
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string TeamsApiBaseAddress { get; set; }

        public string PermissionsApiBaseAddress { get; set; }

        public string CloudApiBaseAddress { get; set; }

        public string AthletesApiBaseAddress { get; set; }

        public string NordbordApiBaseAddress { get; set; }

        public string GroinbarApiBaseAddress { get; set; }
    }
}
