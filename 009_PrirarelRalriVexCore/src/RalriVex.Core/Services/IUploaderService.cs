/*
 * Shared base for the uploader contracts: a settable CurrentStatus, a read-only UploadCount,
 * restarting and cancelling all uploads, and deleting pending uploads for one team.
 */
using System;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IUploaderService
    {
        UploadStatus CurrentStatus { get; set; }

        int UploadCount { get; }

        void RestartUploads();

        void CancelAllUploads();

        Task DeletePendingUploads(Guid teamId);
    }
}
