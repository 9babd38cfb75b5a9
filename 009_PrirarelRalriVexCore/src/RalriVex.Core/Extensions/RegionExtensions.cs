/*
 * Normalizes data-region identifiers into uppercase region codes and maps those codes back to
 * display names or three-letter short forms. A code comes from a free-form data-region string or,
 * when that is empty, from the legacy AzureRegion enum. The reverse mappings match
 * case-insensitively and pass unknown codes through unchanged.
 */
using Prirarel.Cloud.Core.Models.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class RegionExtensions
    {
        private const string AUERegionCode = "AUSTRALIAEAST";
        private const string EUWRegionCode = "EUROPEWEST";
        private const string USERegionCode = "UNITEDSTATESEAST";

        public static string ToRegionCode(this AzureRegion region)
        {
            switch (region)
            {
                case AzureRegion.WestEurope:
                    return EUWRegionCode;
                case AzureRegion.EastUnitedStates:
                    return USERegionCode;
                // Any region other than the two named ones, including values outside the enum,
                // maps to the Australia East code.
                default:
                    return AUERegionCode;
            }
        }

        public static string ToRegionCode(this string dataRegion)
        {
            if (string.IsNullOrEmpty(dataRegion))
            {
                return null;
            }

            return dataRegion.ToUpperInvariant();
        }

        /// <summary>
        /// A null or empty data region falls back to the legacy enum, so this never returns null,
        /// unlike the string overload of ToRegionCode.
        /// </summary>
        public static string GetRegionCode(string dataRegion, AzureRegion legacyRegion)
        {
            return string.IsNullOrEmpty(dataRegion)
                ? legacyRegion.ToRegionCode()
                : dataRegion.ToUpperInvariant();
        }

        public static string DataRegionFromCode(string regionCode)
        {
            if (string.IsNullOrEmpty(regionCode))
                return null;

            // Matching uses the uppercased code, so "europewest" returns "EuropeWest", whereas an
            // unrecognized code is returned in the casing it arrived with.
            switch (regionCode.ToUpperInvariant())
            {
                case AUERegionCode:
                    return "AustraliaEast";
                case EUWRegionCode:
                    return "EuropeWest";
                case USERegionCode:
                    return "UnitedStatesEast";
                default:
                    return regionCode;
            }
        }

        public static string ShortDataRegionFromCode(this string regionCode)
        {
            if (string.IsNullOrEmpty(regionCode))
                return null;

            switch (regionCode.ToUpperInvariant())
            {
                case AUERegionCode:
                    return "AUE";
                case EUWRegionCode:
                    return "EUW";
                case USERegionCode:
                    return "USE";
                default:
                    return regionCode;
            }
        }
    }
}
