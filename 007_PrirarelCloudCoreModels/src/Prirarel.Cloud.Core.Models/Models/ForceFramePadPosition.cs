namespace Prirarel.Cloud.Core.Models.Models
{
    /// <summary>
    ///     Defines the ForceFramePadPosition
    /// </summary>
    public enum ForceFramePadPosition
    {
        /// <summary>
        /// Values are implicit by position, from Inner 0 to OuterOverInner 3.
        /// </summary>
        Inner = 0,
        Outer,
        InnerOverOuter,
        OuterOverInner
    }
}
