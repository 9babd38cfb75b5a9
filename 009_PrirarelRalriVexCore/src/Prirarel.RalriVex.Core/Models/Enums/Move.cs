/*
 * Inner or outer choice, with None as the zero default.
 */
namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Move
    {
        None = 0,
        Inner = 1,
        Outer = 2,
    }
}
