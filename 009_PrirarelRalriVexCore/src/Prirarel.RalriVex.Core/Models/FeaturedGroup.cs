namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// The history value featured beside a test result.
    /// </summary>
    public enum FeaturedGroup
    {
        Nothing,
        PersonalBest,
        Baseline,
        MovingAverage
    }
}
