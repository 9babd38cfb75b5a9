/*
 * Holds one sample of four force readings plus a tick stamp.
 */
using System;

namespace Prirarel.RalriVex.Win32.USB.Events
{
    public class SensorData
    {
        /// <summary>
        /// Only this constructor stamps Ticks with the current UTC time; the others leave it at 0.
        /// </summary>
        public SensorData()
        {
            Ticks = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Copies each side's force into its outer field too, so (5, 7) gives left 5 and 5, right 7
        /// and 7.
        /// </summary>
        public SensorData(double forceLeft, double forceRight)
        {
            ForceLeft = forceLeft;
            ForceRight = forceRight;
            ForceLeftOuter = forceLeft;
            ForceRightOuter = forceRight;
        }

        /// <summary>
        /// Chains first with (1, 2) for input (1, 2, 3, 4), then the body overwrites outer-left to
        /// 2, right to 3 and outer-right to 4.
        /// </summary>
        public SensorData(double forceLeft, double forceLeftOuter, double forceRight, double forceRightOuter) : this(forceLeft, forceLeftOuter)
        {
            ForceLeftOuter = forceLeftOuter;
            ForceRight = forceRight;
            ForceRightOuter = forceRightOuter;
        }

        public double ForceLeft { get; set; }
        public double ForceLeftOuter { get; set; }
        public double ForceRight { get; set; }
        public double ForceRightOuter { get; set; }
        public long Ticks { get; set; }
    }
}
