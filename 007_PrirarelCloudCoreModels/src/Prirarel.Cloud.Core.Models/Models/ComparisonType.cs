namespace Prirarel.Cloud.Core.Models.Models
{
    /// <summary>
    ///     Defines the ComparisonType
    /// </summary>
    public enum ComparisonType
    {
        /// <summary>
        /// Athlete is 0 and the default; Group follows as 1.
        /// </summary>
        Athlete = 0,
        Group
    }
}
