/*
 * Holds a two-part version and orders versions by major number and then by revision, so firmware
 * versions can be compared with >= and <=.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prirarel.RalriVex.Win32.USB
{
    /// <summary>
    /// A hardware or firmware version as the device names it, e.g. "FW1R0" (major 1, revision 0).
    /// </summary>
    public class VersionNumber : IComparable<VersionNumber>
    {
        public static readonly VersionNumber Zero = new VersionNumber(0, 0);

        public VersionNumber(int major, int revision)
        {
            Major = major;
            Revision = revision;
        }

        public int Major { get; }

        public int Revision { get; }

        public static VersionNumber Parse(string version)
        {
            // Every run of digits becomes an int, in order, and the letters are ignored; "FW12R3"
            // gives 12 and 3.
            var numbers = Regex.Matches(version ?? string.Empty, @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();

            // Missing parts default to 0, so "FW2" is 2.0 and text without digits is 0.0.
            return new VersionNumber(numbers.ElementAtOrDefault(0), numbers.ElementAtOrDefault(1));
        }

        public int CompareTo(VersionNumber other)
        {
            // A null other counts as smaller, so every version compares as greater than null.
            return other == null ? 1 : Major != other.Major ? Major.CompareTo(other.Major) : Revision.CompareTo(other.Revision);
        }

        public static bool operator >=(VersionNumber left, VersionNumber right) => left.CompareTo(right) >= 0;

        public static bool operator <=(VersionNumber left, VersionNumber right) => left.CompareTo(right) <= 0;
    }
}
