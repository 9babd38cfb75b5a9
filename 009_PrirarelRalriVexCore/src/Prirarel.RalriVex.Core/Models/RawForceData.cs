/*
 * One raw sample row for CsvHelper, with Index attributes fixing the column order: ticks, then
 * left and right force, then left and right torque.
 */
using CsvHelper.Configuration.Attributes;
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class RawForceData
    {
        [Index(0)]
        public long Ticks { get; set; }

        [Index(1)]
        public double LeftForce { get; set; }

        [Index(2)]
        public double RightForce { get; set; }

        [Index(3)]
        public double LeftTorque { get; set; }

        [Index(4)]
        public double RightTorque { get; set; }
    }
}
