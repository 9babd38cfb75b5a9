// Stands in for LiveCharts: LiveCharts.Defaults, a namespace one file names (with no member called); its
// ObservableValue is a chart value that tells when it changes.
using System.ComponentModel;

namespace LiveCharts.Defaults
{
    public class ObservableValue : INotifyPropertyChanged
    {
        private double value;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Value
        {
            get => this.value;
            set
            {
                this.value = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Value)));
            }
        }
    }
}
