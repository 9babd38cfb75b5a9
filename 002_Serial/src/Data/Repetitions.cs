/*
 * Event data carrying a single repetition number and nothing else.
 */
using System;

namespace Prirarel.RalriVex.Win32.USB
{
    public class Repetitions : EventArgs
    {
        public int RepetitionNumber { get; set; }
    }
}
