/*
 * Prism publish/subscribe event whose payload is a single bool.
 */
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class ConnectivityEvent : PubSubEvent<bool> { }
}
