/*
 * Prism publish/subscribe event whose payload is a single string.
 */
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class AthleteTestPositionSelectedEvent : PubSubEvent<string> { }
}
