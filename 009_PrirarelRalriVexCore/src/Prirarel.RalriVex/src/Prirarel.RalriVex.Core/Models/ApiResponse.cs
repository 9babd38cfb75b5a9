/*
 * Records the outcome of an API call: an optional HTTP status, any exception, and whether the call
 * was queued rather than sent.
 */
using System;
using System.Net;

namespace Prirarel.RalriVex.Core.Models
{
    public class ApiResponse
    {
        public HttpStatusCode? StatusCode { get; private set; }
        public Exception Error { get; private set; }
        /// <summary>
        /// Offline fallback is allowed only while no status code has been set; marking the call as
        /// queued sets OK, which turns the fallback off.
        /// </summary>
        public bool IsOfflineFallbackAllowed => !StatusCode.HasValue;

        public bool IsQueued { get; private set; }

        public void SetStatusCode(HttpStatusCode? statusCode) => StatusCode = statusCode;
        public void SetError(Exception error) => Error = error;
        public void SetIsQueued(bool isQueued)
        {
            IsQueued = isQueued;

            if (isQueued)
            {
                // Queuing counts as success: SetIsQueued(true) sets StatusCode to 200 OK, while
                // SetIsQueued(false) leaves any existing status untouched.
                StatusCode = HttpStatusCode.OK;
            }
        }
    }
}
