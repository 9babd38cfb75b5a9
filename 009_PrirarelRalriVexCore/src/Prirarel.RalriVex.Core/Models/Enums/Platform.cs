/*
 * Target platforms numbered 1 to 4; 0 matches no platform.
 */
namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Platform
    {
        Windows = 1,
        IOS,
        MacOS,
        Android
    }
}
