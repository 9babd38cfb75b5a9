/*
 * Pairs a team Guid with a region code and is valid only when the Guid is non-empty and the code
 * is non-empty.
 */
namespace Prirarel.RalriVex.Core.Models
{
    using System;

    public struct TeamRegion
    {
        public TeamRegion(Guid teamId, string regionCode)
        {
            this.TeamId = teamId;
            this.RegionCode = regionCode;
        }

        public Guid TeamId { get; }

        public string RegionCode { get; }

        public bool IsValid => this.TeamId != Guid.Empty && !string.IsNullOrEmpty(this.RegionCode);

        public override string ToString()
        {
            // An empty Guid prints "Invalid"; a set Guid without a code prints the Guid followed
            // by "@ Unknown Region".
            if (!this.IsValid && this.TeamId == Guid.Empty)
            {
                return "Invalid";
            }

            return $"{this.TeamId} @ {(this.IsValid ? this.RegionCode : "Unknown Region")}";
        }
    }
}
