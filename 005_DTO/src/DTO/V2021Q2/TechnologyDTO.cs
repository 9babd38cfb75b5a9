namespace Prirarel.Cloud.Team.Core.DTO.V2021Q2
{
    /// <summary>
    /// The technology dto.
    /// </summary>
    public class TechnologyDto
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }
    }
}
