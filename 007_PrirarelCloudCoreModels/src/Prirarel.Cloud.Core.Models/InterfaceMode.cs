/*
 * Lists two interface modes, Group as 0 and Clinical as 1, with matching description text.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Core.Models
{
    public enum InterfaceMode
    {
        [Description("Group")]
        Group = 0,

        [Description("Clinical")]
        Clinical
    }
}
