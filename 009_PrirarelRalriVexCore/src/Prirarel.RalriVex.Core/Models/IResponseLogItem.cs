using System;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// An entry of the response log: a request, its response, an exception or a log message.
    /// </summary>
    public interface IResponseLogItem
    {
        DateTime Time { get; }

        string Source { get; }

        string Region { get; }

        string Message { get; }

        string Status { get; }

        int? StatusValue { get; }

        bool IsError { get; }

        bool IsRequest { get; }

        bool IsResponse { get; }

        bool IsNotified { get; }
    }
}
