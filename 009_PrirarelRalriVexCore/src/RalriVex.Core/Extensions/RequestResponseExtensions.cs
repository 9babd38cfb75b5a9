/*
 * Builds exception, response and log records from a RequestInfo and publishes them, or the
 * RequestInfo itself, through one RequestResponseEvent on a Prism event aggregator. It also
 * formats log items into a single text line. Each Publish overload wraps its payload with the
 * matching To* factory. When a required argument is missing, the overload silently does nothing,
 * so callers need no null checks of their own.
 */
using Prism.Events;
using System;
using System.Net;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class RequestResponseExtensions
    {
        public static ExceptionInfo ToExceptionInfo(this Exception ex, RequestInfo requestInfo, bool isNotified = true)
        {
            return new ExceptionInfo(requestInfo, ex, isNotified);
        }

        public static ResponseInfo ToResponseInfo(this HttpStatusCode statusCode, string reasonPhrase, RequestInfo requestInfo, string message)
        {
            return new ResponseInfo(requestInfo, statusCode, reasonPhrase, message);
        }

        public static LogInfo ToLogInfo(this string status, string message, RequestInfo requestInfo, bool isError = true, bool isNotified = true)
        {
            // A null requestInfo leaves source and region null. The record is marked as an error
            // only when the request does not ask to ignore errors, so IsIgnoreError being true
            // always clears the flag.
            return new LogInfo(requestInfo?.Source, requestInfo?.Region, status, message, isError && !(requestInfo?.IsIgnoreError ?? false), isNotified);
        }

        public static void Publish(this RequestInfo requestInfo, IEventAggregator eventAggregator)
        {
            if (requestInfo != null && eventAggregator != null)
            {
                eventAggregator.GetEvent<RequestResponseEvent>().Publish(requestInfo);
            }
        }

        public static void Publish(this RequestInfo requestInfo, IEventAggregator eventAggregator, Exception ex, bool isNotified = true)
        {
            if (requestInfo != null && ex != null && eventAggregator != null)
            {
                eventAggregator.GetEvent<RequestResponseEvent>().Publish(ex.ToExceptionInfo(requestInfo, isNotified));
            }
        }

        public static void Publish(this RequestInfo requestInfo, IEventAggregator eventAggregator, HttpStatusCode statusCode, string reasonPhrase, string message = null)
        {
            if (requestInfo != null && eventAggregator != null)
            {
                eventAggregator.GetEvent<RequestResponseEvent>().Publish(statusCode.ToResponseInfo(reasonPhrase, requestInfo, message));
            }
        }

        /// <summary>
        /// Unlike ToLogInfo, isError defaults to false here, and a null, empty or whitespace
        /// message publishes nothing.
        /// </summary>
        public static void Publish(this RequestInfo requestInfo, IEventAggregator eventAggregator, string status, string message, bool isError = false, bool isNotified = true)
        {
            if (requestInfo != null && !string.IsNullOrWhiteSpace(message) && eventAggregator != null)
            {
                eventAggregator.GetEvent<RequestResponseEvent>().Publish(status.ToLogInfo(message, requestInfo, isError, isNotified));
            }
        }

        public static string ToLogString(this IResponseLogItem item)
        {
            // Response takes precedence over request, and neither gives UPDATE. For a request with
            // Source "api", Status "OK", no status value, no message, and neither the error nor
            // the notified flag set, the line is the time followed by " - REQUEST - api - OK".
            return $"{item.Time.ToString("yyyy-MM-dd HH:mm:ss")} - " +
                   $"{(item.IsResponse ? "RESPONSE" : item.IsRequest ? "REQUEST" : "UPDATE")}" +
                   $"{(item.IsError ? " ERROR" : string.Empty)}" +
                   $"{(item.IsNotified ? " (NOTIFIED)" : string.Empty)} - " +
                   $"{(string.IsNullOrWhiteSpace(item.Source) ? "No-Source" : item.Source)} - " +
                   $"{(string.IsNullOrWhiteSpace(item.Status) ? "No-Status" : item.Status)}" +
                   $"{(item.StatusValue.HasValue ? $" ({item.StatusValue.Value})" : string.Empty)}" +
                   $"{(string.IsNullOrWhiteSpace(item.Message) ? string.Empty : $" - {item.Message}")}";
        }
    }
}
