/*
 * Records one outgoing HTTP request as an immutable log item. Its fixed members mark it as a
 * request that is never an error and never notified. ResponseInfo copies its source, region,
 * method and ignore flag from an instance of this class.
 */
namespace Prirarel.RalriVex.Core.Models
{
    using System;
    using System.Net.Http;

    using Extensions;

    public class RequestInfo : IResponseLogItem
    {
        public RequestInfo(string caller, string sender, HttpMethod method, string uri, string region = null, bool isIgnoreError = false)
        {
            // Local clock time, not UTC.
            this.Time = DateTime.Now;
            this.Caller = caller;
            this.Sender = sender;
            this.Method = method;
            this.Uri = uri;
            this.Region = region.ShortDataRegionFromCode();
            this.IsIgnoreError = isIgnoreError;
        }

        public DateTime Time { get; }

        /// <summary>
        /// Computed on each read; a null Caller gives null without calling SplitFunctionName.
        /// </summary>
        public string Source => this.Caller?.SplitFunctionName();

        public string Caller { get; }

        public string Sender { get; }

        public HttpMethod Method { get; }

        public string Region { get; }

        public string Uri { get; }

        public bool IsIgnoreError { get; }

        public string Status => "Request";

        public int? StatusValue => null;

        public bool IsError => false;

        public bool IsRequest => true;

        public bool IsResponse => false;

        public bool IsNotified => false;

        /// <summary>
        /// For example, a GET to /teams reads "GET /teams".
        /// </summary>
        public string Message => $"{this.Method} {this.Uri}";
    }
}
