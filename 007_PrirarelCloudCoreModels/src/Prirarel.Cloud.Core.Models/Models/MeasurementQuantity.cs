/*
 * Lists measured quantity kinds, with None as 0 and so the default value.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum MeasurementQuantity
    {
        None = 0,
        Time,
        Distance
    }
}
