namespace Prirarel.Cloud.Core.Models.Models
{
    /// <summary>
    ///     Defines the ForceIndicator
    /// </summary>
    public enum ForceIndicator
    {
        /// <summary>
        /// AvgForce is last at 3; inserting a member earlier shifts it.
        /// </summary>
        Impulse = 0,
        MaxForce,
        Torque,
        AvgForce
    }
}
