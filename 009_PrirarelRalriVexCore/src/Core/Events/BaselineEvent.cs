/*
 * Plain payload that pairs two ForceSet values, Inner and Outer.
 */
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Events
{
    public class BaselineEventArgs
    {
        public ForceSet Inner { get; set; }

        public ForceSet Outer { get; set; }
    }
}
