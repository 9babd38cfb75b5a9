// Stands in for Prism (Prism.Core): System.Collections.ObjectModel.CollectionExtensions.AddRange, written from this
// code's callers (adding forces to the observable collections of a training repetition).
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }

            return collection;
        }
    }
}
