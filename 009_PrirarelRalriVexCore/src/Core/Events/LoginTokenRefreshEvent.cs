/*
 * Prism publish/subscribe event with no payload, so subscribers receive only the notification.
 */
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class LoginTokenRefreshEvent : PubSubEvent { }
}
