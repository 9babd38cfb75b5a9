/*
 * Event data carrying a list of finished repetitions, each a RepsList.
 */
using System;
using System.Collections.Generic;

namespace Prirarel.RalriVex.Win32.USB
{
    public class RepsLists : EventArgs
    {
        public List<RepsList> RepsList { get; set; }
    }
}
