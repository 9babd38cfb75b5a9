/*
 * Lists force kinds, with None as 0 and so the default value.
 */
namespace Prirarel.Cloud.Core.Models
{
    public enum ForceType
    {
        None,
        Tension,
        Compression
    }
}
