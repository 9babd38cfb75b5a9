namespace Prirarel.Cloud.Core.Models.Models
{
    /// <summary>
    ///     Defines the ChartType
    /// </summary>
    public enum ChartType
    {
        /// <summary>
        /// Radar and HorizontalBar take 1 and 2 by position.
        /// </summary>
        VerticalBar = 0,
        Radar,
        HorizontalBar
    }
}
