/*
 * Records a received HTTP response as a log item, taking source, region, method and the ignore
 * flag from the RequestInfo that produced it. IsError decides whether the item is an error and is
 * notified: 200, 201 and 204 succeed, a 404 on a GET is tolerated, and the ignore flag suppresses
 * any error.
 */
namespace Prirarel.RalriVex.Core.Models
{
    using System;
    using System.Net;
    using System.Net.Http;

    public class ResponseInfo : IResponseLogItem
    {
        public ResponseInfo(RequestInfo requestInfo, HttpStatusCode statusCode, string reasonPhrase, string message)
        {
            this.Time = DateTime.Now;
            // A null requestInfo is accepted: Source, Region and Method stay null and
            // IsIgnoreError becomes false.
            this.Source = requestInfo?.Source;
            this.Region = requestInfo?.Region;
            this.Message = message ?? string.Empty;
            this.Method = requestInfo?.Method;
            this.StatusCode = statusCode;
            this.ReasonPhrase = reasonPhrase;
            this.IsIgnoreError = requestInfo?.IsIgnoreError ?? false;
        }

        public DateTime Time { get; }

        public string Source { get; }

        public string Region { get; }

        public string Message { get; }

        /// <summary>
        /// Uses the reason phrase when it has text; a blank phrase with a 404 reads as the enum
        /// name "NotFound".
        /// </summary>
        public string Status => !string.IsNullOrWhiteSpace(this.ReasonPhrase) ? this.ReasonPhrase : this.StatusCode.ToString();

        public int? StatusValue => (int?)this.StatusCode;

        public bool IsRequest => false;

        public bool IsResponse => true;

        public bool IsNotified => this.IsError;

        public bool IsIgnoreError { get; }

        private HttpStatusCode StatusCode { get; }

        private HttpMethod Method { get; }

        private string ReasonPhrase { get; }

        /// <summary>
        /// Examples: 404 on a POST without the flag is an error; 404 on a GET is not; 500 with the
        /// flag is not.
        /// </summary>
        public bool IsError => !this.IsOkResponse && !this.IsGetNotFound && !this.IsIgnoreError;

        private bool IsOkResponse =>
            this.StatusCode == HttpStatusCode.OK ||
            this.StatusCode == HttpStatusCode.Created ||
            this.StatusCode == HttpStatusCode.NoContent;

        private bool IsGetNotFound => this.StatusCode == HttpStatusCode.NotFound && this.Method == HttpMethod.Get;
    }
}
