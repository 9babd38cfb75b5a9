/*
 * Lists two hip test types, each tagged with its number as a Description.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Win32.USB
{
    public static class Hip
    {
        public enum TestType
        {
            [Description("1")]
            Pull = 0,
            [Description("2")]
            Squeeze = 1
        }
    }
}
