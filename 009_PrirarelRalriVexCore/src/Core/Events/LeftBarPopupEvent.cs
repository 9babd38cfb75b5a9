/*
 * Prism event whose payload is a tuple of string, bool, nullable TimeSpan and object array.
 */
using System;
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class LeftBarPopupEvent : PubSubEvent<(string, bool, TimeSpan?, object[])>
    {
    }
}
