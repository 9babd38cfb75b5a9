using System;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// A calibration point of a channel: the ADC value read at the calibration force (in 1/4 N).
    /// </summary>
    public class CalibrationTableItem
    {
        public int AcdValue { get; set; }

        public int CalValue { get; set; }

        public double MVV { get; private set; }

        public double MvvRounded => Math.Round(MVV, 3);

        /// <summary>
        /// The sensitivity (mV/V) back from the point, the inverse of NordDataLoggerBase.AddCalcPointDirect:
        /// AcdValue = (newtons / 981) * (mvv / 1000) * 64 * 2^17.
        /// </summary>
        public void SetMVV()
        {
            double newtons = CalValue / 4.0;

            MVV = newtons == 0.0 ? 0.0 : AcdValue * 981.0 * 1000.0 / (newtons * 64.0 * Math.Pow(2.0, 17.0));
        }
    }
}
