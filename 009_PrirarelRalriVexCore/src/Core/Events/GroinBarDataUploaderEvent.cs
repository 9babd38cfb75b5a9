/*
 * Prism publish/subscribe event whose payload is one GroinBarTestData instance.
 */
using Prism.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Events
{
    public class GroinBarDataUploaderEvent : PubSubEvent<GroinBarTestData> { }
}
