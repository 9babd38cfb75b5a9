// Stands in for WPF (PresentationCore) in the tests' process on Linux, where WPF does not run: the members the code
// below the views calls (the colours and dashes of chart sections, visibility).
namespace System.Windows
{
    public enum Visibility
    {
        Visible, Hidden, Collapsed
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public static Color FromRgb(byte r, byte g, byte b) => new Color();
    }

    public static class Colors
    {
        public static Color Green => Color.FromRgb(0, 128, 0);

        public static Color Transparent => new Color();
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
        }
    }

    public static class Brushes
    {
        public static SolidColorBrush Gray => new SolidColorBrush(Color.FromRgb(128, 128, 128));
    }

    public sealed class DoubleCollection
    {
        public void Add(double value)
        {
        }
    }
}
