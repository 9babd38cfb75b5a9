/*
 * Event data carrying one chip identifier string as its only payload.
 */
using System;

namespace Prirarel.RalriVex.Win32.USB
{
    public class UpgradeFirmware : EventArgs
    {
        public string ChipID { get; set; }
    }
}
