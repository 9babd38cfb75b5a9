/*
 * Classifies a device description string by case-insensitive matching, either on a full product
 * word anywhere in it or on a two-letter prefix at its start; null or whitespace input never
 * matches.
 */
namespace Prirarel.RalriVex.Core.Extensions
{
    using System;

    public static class DeviceStringExtensions
    {
        public static bool IsForceFrameDeviceString(this string device)
        {
            if (string.IsNullOrWhiteSpace(device))
            {
                return false;
            }

            if (device.Contains("ForceFrame", StringComparison.OrdinalIgnoreCase) ||
                device.Contains("GroinBar", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Example: "gb-01" starts with "GB" when case is ignored, so it counts as a ForceFrame
            // string even without the full word.
            if (device.StartsWith("FF", StringComparison.OrdinalIgnoreCase) ||
                device.StartsWith("GB", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool IsNordBordDeviceString(this string device)
        {
            if (string.IsNullOrWhiteSpace(device))
            {
                return false;
            }

            if (device.Contains("NordBord", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (device.StartsWith("NB", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
