/*
 * Adds a sequence to an ObservableCollection, keeping the items' order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Prirarel.RalriVex.Win32.USB.Services.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // One Add per item, so observers get one change notification each.
                collection.Add(item);
            }
        }
    }
}
