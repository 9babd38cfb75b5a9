/*
 * Prism publish/subscribe event that carries a single bool payload.
 */
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class TestTypeRefreshEvent : PubSubEvent<bool> { }
}
