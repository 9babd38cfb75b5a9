/*
 * Log item for a plain message, stamped with local time; the region is stored in the short form
 * produced by a project extension, and there is no numeric status.
 */
using System;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Models
{
    public class LogInfo : IResponseLogItem
    {
        public LogInfo(string source, string region, string status, string message, bool isError, bool isNotified)
        {
            Time = DateTime.Now;
            Source = source;
            // Stores the form returned by ShortDataRegionFromCode rather than the raw region code.
            Region = region.ShortDataRegionFromCode();
            Status = status;
            Message = message;
            // An error needs a message: isError true with an empty or whitespace message gives
            // IsError false.
            IsError = isError && !string.IsNullOrWhiteSpace(message);
            IsNotified = isNotified;
        }

        public DateTime Time { get; }

        public string Source { get; }

        public string Region { get; }


        public string Status { get; }

        public int? StatusValue => null;

        public bool IsError { get; }

        public bool IsRequest => false;

        public bool IsResponse => false;

        public bool IsNotified { get; }

        public string Message { get; }
    }
}
