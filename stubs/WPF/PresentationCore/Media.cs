// Stands in for WPF (PresentationCore) in the tests' process on Linux, where WPF does not run: the members the code
// below the views calls (the colours and dashes of chart sections, visibility).
using System.Collections;
using System.Collections.Generic;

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
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromRgb(byte r, byte g, byte b) => new Color { A = 255, R = r, G = g, B = b };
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
            this.Color = color;
        }

        public Color Color { get; }
    }

    public static class Brushes
    {
        public static SolidColorBrush Gray => new SolidColorBrush(Color.FromRgb(128, 128, 128));
    }

    public sealed class DoubleCollection : IEnumerable<double>
    {
        private readonly List<double> values = new List<double>();

        public void Add(double value) => this.values.Add(value);

        public IEnumerator<double> GetEnumerator() => this.values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
