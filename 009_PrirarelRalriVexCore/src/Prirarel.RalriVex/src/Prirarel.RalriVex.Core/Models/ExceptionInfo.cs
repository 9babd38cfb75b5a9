/*
 * Wraps an exception as a log item stamped with local time, source and region; it reports the
 * status "Exception", no numeric status, and is neither a request nor a response.
 */
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class ExceptionInfo : IResponseLogItem
    {
        public ExceptionInfo(string source, string region, Exception ex, bool isNotified, bool isIgnoreError = false)
        {
            Time = DateTime.Now;
            Source = source;
            Region = region;
            Exception = ex;
            // ex must not be null, because its Message is read here.
            Message = ex.Message;
            // The entry is flagged as an error unless the caller asks for the error to be ignored.
            IsError = !isIgnoreError;
            IsNotified = isNotified;
        }

        /// <summary>
        /// A null requestInfo gives a null source and region and is treated as not ignored, so the
        /// entry counts as an error.
        /// </summary>
        public ExceptionInfo(RequestInfo requestInfo, Exception ex, bool isNotified) : this(requestInfo?.Source, requestInfo?.Region,ex, isNotified, requestInfo?.IsIgnoreError ?? false)
        {
        }

        public DateTime Time { get; }

        public string Source { get; }

        public string Region { get; }

        public string Status => "Exception";

        public int? StatusValue => null;

        public bool IsError { get; }

        public bool IsRequest => false;

        public bool IsResponse => false;

        public bool IsNotified { get; }

        public Exception Exception { get; }

        public string Message { get; }
    }
}
