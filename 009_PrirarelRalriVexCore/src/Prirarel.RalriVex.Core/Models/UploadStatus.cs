namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// The state of an uploader's queue.
    /// </summary>
    public enum UploadStatus
    {
        None,
        Uploading,
        Deleting
    }
}
