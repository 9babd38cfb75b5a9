namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3
{
    /// <summary>
    /// This is a Prirarel master data structure
    /// </summary>
    public enum MappingProcessStatus
    {
        /// <summary>
        /// NotStarted
        /// </summary>
        NotStarted = 0,
        /// <summary>
        /// InProgress
        /// </summary>
        InProgress,
        /// <summary>
        /// Complete
        /// </summary>
        Complete,
        /// <summary>
        /// Error
        /// </summary>
        Error = 4
    }
}
