using System.IO;

namespace Prirarel.Cloud.Core.Models.Models
{
    public class BlobStreamContent
    {
        /// <summary>
        ///     Gets or sets the Stream
        /// </summary>
        public Stream BlobStream { get; set; }

        /// <summary>
        ///     Gets or sets the Content Type
        /// </summary>
        public string ContentType { get; set; }
    }
}
