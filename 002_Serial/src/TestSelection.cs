/*
 * Lists five test modes; only Force and Torque carry a Description, so looking one up on the other
 * three finds no attribute.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Win32.USB
{
    public static class TestSelection
    {
        public enum Mode
        {
            [Description("1")]
            Force = 0,
            [Description("2")]
            Torque = 1,
            Manual = 2,
            SingleTest = 3,
            FTARGET_PEAK = 4
        }
    }
}
