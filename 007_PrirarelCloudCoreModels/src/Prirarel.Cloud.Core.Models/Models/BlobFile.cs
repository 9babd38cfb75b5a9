/*
 * Describes one stored file by name, size, last change time and a deletion flag.
 */
using System;

namespace Prirarel.Cloud.Core.Models.Models
{
    public class BlobFile
    {
        public bool IsDeleted { get; set; }

        public string Name { get; set; }

        public DateTime LastModifiedDateUtc { get; set; }

        public long Size { get; set; }
    }
}
