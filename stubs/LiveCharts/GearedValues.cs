// Stands in for LiveCharts.Geared: LiveCharts.Geared.GearedValues<T> and Quality, written from this code's callers:
// the values of a chart series, an observable list (no WPF type involved).
using LiveCharts.Helpers;

namespace LiveCharts.Geared
{
    public enum Quality
    {
        Low,
        Medium,
        High,
        Highest,
    }

    public class GearedValues<T> : NoisyCollection<T>
    {
        public Quality Quality { get; set; } = Quality.High;
    }
}
