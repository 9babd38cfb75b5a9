/*
 * Event data carrying one channel's number and its list of calibration points, each a
 * CalibrationTableItem.
 */
using System;
using System.Collections.Generic;

namespace Prirarel.RalriVex.Win32.USB
{
    public class CalibrationTable : EventArgs
    {
        public int Channel { get; set; }

        public List<CalibrationTableItem> Calibrations { get; set; }
    }
}
