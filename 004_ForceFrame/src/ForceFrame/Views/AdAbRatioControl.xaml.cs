/*
 * Code-behind for a WPF control that loads its XAML markup in the constructor and exposes one
 * bindable boolean, NewStyle, backed by a dependency property that defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for AdAbRatioControl.xaml
    /// </summary>
    public partial class AdAbRatioControl
    {
        /// <summary>
        /// Registered with a default of true, so reading NewStyle before anything sets it returns
        /// true.
        /// </summary>
        public static readonly DependencyProperty NewStyleProperty =
            DependencyProperty.Register(
                nameof(NewStyle),
                typeof(bool),
                typeof(AdAbRatioControl),
                new PropertyMetadata(true)
            );

        public AdAbRatioControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, because WPF bindings and styles set
        /// the dependency property directly and skip this setter.
        /// </summary>
        public bool NewStyle
        {
            get
            {
                return (bool)GetValue(NewStyleProperty);
            }

            set
            {
                SetValue(NewStyleProperty, value);
            }
        }
    }
}
