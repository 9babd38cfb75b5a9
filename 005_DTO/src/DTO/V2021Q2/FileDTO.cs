namespace Prirarel.Cloud.Team.Core.DTO.V2021Q2
{
    using System;

    /// <summary>
    /// A DTO representing metadata for a file stored in some storage server.
    /// </summary>
    public class FileDto
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the date the file was last modified.
        /// </summary>
        public DateTime LastModifiedDateUtc { get; set; }

        /// <summary>
        /// Gets or sets the file size.
        /// </summary>
        public long FileSize { get; set; }
    }
}
