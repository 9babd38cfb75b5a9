// Stands in for LiveCharts: LiveCharts.Events.RangeChangedEventArgs, written from this code's callers (the visible
// range of an axis after a zoom or pan).
namespace LiveCharts.Events
{
    public class RangeChangedEventArgs
    {
        public double Range { get; set; }
    }
}
