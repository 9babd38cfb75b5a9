/*
 * Prism event whose payload is a read-only list of IResponseLogItem entries.
 */
using System.Collections.Generic;
using Prism.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Events
{
    public class ResponseLogEvent : PubSubEvent<IReadOnlyList<IResponseLogItem>> { }
}
