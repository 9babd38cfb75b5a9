/*
 * Code-behind for a WPF user control whose layout and content come from its XAML markup.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for FeaturedMenuControl.xaml
    /// </summary>
    public partial class FeaturedMenuControl : UserControl
    {
        public FeaturedMenuControl()
        {
            // Builds the XAML-defined tree; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
