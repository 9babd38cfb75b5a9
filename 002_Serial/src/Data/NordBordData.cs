using System;
using System.Collections.Generic;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// One sample of forces (N) and torques (Nm); as DataReceived event data, OutputList holds the samples of one read.
    /// </summary>
    public class NordBordData : EventArgs
    {
        public NordBordData()
        {
            Ticks = DateTime.UtcNow.Ticks;
        }

        public double Time { get; set; }

        public double LeftInner { get; set; }

        public double RightInner { get; set; }

        public double LeftOuter { get; set; }

        public double RightOuter { get; set; }

        public double LeftLegTorque { get; set; }

        public double RightLegTorque { get; set; }

        public int RepetitionNumber { get; set; }

        public long Ticks { get; set; }

        public List<NordBordData> OutputList { get; set; }
    }
}
