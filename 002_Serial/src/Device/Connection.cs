/*
 * Names the kinds of device link; USB is its only member.
 */
namespace Prirarel.RalriVex.Win32.USB
{
    public enum Connection
    {
        USB
    }
}
