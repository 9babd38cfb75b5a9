/*
 * Named platforms numbered from 1, so the default value 0 names none.
 */
namespace Prirarel.Cloud.Core.Enums
{
    public enum Platform
    {
        Windows = 1,
        iOS = 2,
        MacOS = 3,
        Android = 4
    }
}
