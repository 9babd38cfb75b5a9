using System;

namespace Prirarel.RalriVex.Win32.USB
{
    public static class NordbordTest
    {
        public enum Mode
        {
            Nordic,
            ISO,
            HIP_ABAD,
            DYNO,

            // A ForceFrame training's measurement (its only caller): on the four paddles
            Measurement = HIP_ABAD
        }

        /// <summary>
        /// The measuring mode of a test type: the NordBord's Nordic and Razor are measured on both legs
        /// together (each leg apart when the rep max of a single-leg exercise is taken), its ISO tests
        /// and NB Custom per leg; the ForceFrame's Dyno as DYNO and its other tests on the four paddles.
        /// </summary>
        public static Mode ToEnum(string testTypeName, bool takeRepMax = false, bool singleLeg = false)
        {
            var name = testTypeName?.Trim() ?? string.Empty;

            if (name.Equals("Nordic", StringComparison.OrdinalIgnoreCase) || name.Equals("Razor", StringComparison.OrdinalIgnoreCase))
            {
                return takeRepMax && singleLeg ? Mode.ISO : Mode.Nordic;
            }

            if (name.StartsWith("ISO", StringComparison.OrdinalIgnoreCase) || name.Equals("NB Custom", StringComparison.OrdinalIgnoreCase))
            {
                return Mode.ISO;
            }

            return name.Equals("Dyno", StringComparison.OrdinalIgnoreCase) ? Mode.DYNO : Mode.HIP_ABAD;
        }
    }
}
