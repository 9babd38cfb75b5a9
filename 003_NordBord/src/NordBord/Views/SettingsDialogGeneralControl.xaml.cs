/*
 * WPF user control code-behind whose constructor only loads the content defined in its paired
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reactive;
using MahApps.Metro.Controls.Dialogs;

using Prirarel.RalriVex.NordBord.ViewModels;

namespace Prirarel.RalriVex.NordBord.Views {
    /// <summary>
    /// Interaction logic for SettingsDialogGeneralControl.xaml
    /// </summary>
    public partial class SettingsDialogGeneralControl : UserControl {
        public SettingsDialogGeneralControl () {
            // Named XAML elements stay null until this call builds the element tree.
            InitializeComponent ();
        }
    }
}
