/*
 * ObservableCollection that appends many items and then raises one Count change, one indexer
 * change and one Reset. This spares bound views a notification per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}"/> that adds a range of items with one change notification.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Null adds nothing and raises no notifications. An empty sequence still raises them.
            if (items == null)
            {
                return;
            }

            // Throws if called from a CollectionChanged handler while more than one handler is
            // attached, just as the base Add does.
            this.CheckReentrancy();
            foreach (var item in items)
            {
                // Writing to Items bypasses the per-item Add notifications of the base class.
                this.Items.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset is used instead of a multi-item Add because WPF collection views reject range
            // changes.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
