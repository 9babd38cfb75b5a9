// Stands in for LiveCharts: LiveCharts.Defaults, a namespace one file names (with no member called); it holds
// LiveCharts' ObservableValue, with none of its members.
namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
    }
}
