/*
 * Lists four chart tile kinds, numbered 0 to 3 starting from Longitudinal.
 */
namespace Prirarel.Cloud.Core.Models.Models
{
    public enum ChartTileType
    {
        Longitudinal = 0,
        Standardised,
        Calculation,
        Comparison
    }
}
