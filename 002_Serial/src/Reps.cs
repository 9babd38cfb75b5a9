/*
 * Lists two rep types; here Squeeze is 0 and Pull 1, the reverse of Hip.TestType.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Win32.USB
{
    public static class Reps
    {
        public enum Type
        {
            [Description("1")]
            Squeeze = 0,
            [Description("2")]
            Pull = 1
        }
    }
}
