// Stands in for MahApps.Metro: MahApps.Metro.Controls.MetroWindow, written from this code's callers (the NordBord
// shell is a Controls:MetroWindow in XAML): a plain WPF window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
