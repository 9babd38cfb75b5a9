namespace Prirarel.RalriVex.Core.Constants
{
    /// <summary>
    /// Units shown beside force goals and tolerances.
    /// </summary>
    public static class Constants
    {
        public const string NewtonUnit = "N";

        public const string PercentageUnit = "%";
    }
}
