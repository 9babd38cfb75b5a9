// Stands in for LiveCharts.Wpf: LiveCharts.Wpf.AxisSection and SectionsCollection, written from this code's callers
// (the marks that the charts view models put on the time axis: value, tooltip, stroke, dash pattern).
using System.Windows.Media;
using LiveCharts.Helpers;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Plain class; LiveCharts.Wpf's is a FrameworkElement.
    /// </summary>
    public class AxisSection
    {
        public double Value { get; set; }

        public object ToolTip { get; set; }

        public Brush Stroke { get; set; }

        public DoubleCollection StrokeDashArray { get; set; }
    }

    public class SectionsCollection : NoisyCollection<AxisSection>
    {
    }
}
