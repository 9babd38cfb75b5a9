// Stands in for LiveCharts: LiveCharts.Helpers.NoisyCollection<T>, written from this code's callers: the observable
// list under the chart values and sections (AddRange; Dispose lets go of the values).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts.Helpers
{
    public class NoisyCollection<T> : ObservableCollection<T>, IDisposable
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        public void Dispose() => this.Clear();
    }
}
