/*
 * Prism publish/subscribe event whose payload is one bool value.
 */
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class SyncingEvent : PubSubEvent<bool> { }
}
