/*
 * Numbers three device kinds, with None at 0 and Unknown at 99.
 */
namespace Prirarel.RalriVex.Win32.USB
{
    public enum DeviceType
    {
        None = 0,
        NordBord = 1,
        ForceFrame = 2,
        KneeBar = 3,
        Unknown = 99
    }
}
