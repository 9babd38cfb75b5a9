/*
 * Keeps a browser element's Source in step with the Uri string of an
 * EmbeddedBrowserControlViewModel used as DataContext. It follows DataContext swaps and the view
 * model's PropertyChanged. On Unloaded it drops these subscriptions and blanks the page, and on
 * Loaded it restores them so the control works again when re-added.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.Core.Views
{
    public partial class EmbeddedBrowserControl : UserControl
    {
        public EmbeddedBrowserControl()
        {
            DataContextChanged += EmbeddedBrowserControl_DataContextChanged;
            Unloaded += EmbeddedBrowserControl_Unloaded;
            Loaded += EmbeddedBrowserControl_Loaded;
            InitializeComponent();
        }

        private EmbeddedBrowserControlViewModel ViewModel => DataContext as EmbeddedBrowserControlViewModel;

        /// <summary>
        /// Moves the PropertyChanged subscription from the old view model to the new one and shows
        /// the new address at once.
        /// </summary>
        private void EmbeddedBrowserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is EmbeddedBrowserControlViewModel vm) vm.PropertyChanged -= ViewModel_PropertyChanged;
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                UpdateUri();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EmbeddedBrowserControlViewModel.Uri)) UpdateUri();
        }

        /// <summary>
        /// Unloaded removed every handler, so they are attached again here; each is removed first
        /// so a Loaded without a prior Unloaded never leaves one attached twice.
        /// </summary>
        private void EmbeddedBrowserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= EmbeddedBrowserControl_Unloaded;
            Unloaded += EmbeddedBrowserControl_Unloaded;
            DataContextChanged -= EmbeddedBrowserControl_DataContextChanged;
            DataContextChanged += EmbeddedBrowserControl_DataContextChanged;
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                UpdateUri();
            }
        }

        private void EmbeddedBrowserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            Unloaded -= EmbeddedBrowserControl_Unloaded;
            DataContextChanged -= EmbeddedBrowserControl_DataContextChanged;
            Browser.Source = null;
        }

        /// <summary>
        /// A null Uri leaves the page as is and a blank or whitespace one clears it. Anything else
        /// must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        private void UpdateUri()
        {
            if (ViewModel.Uri == null || Equals(Browser.Source, ViewModel.Uri)) return;

            Browser.Source = string.IsNullOrWhiteSpace(ViewModel.Uri) ? null : new Uri(ViewModel.Uri);
        }
    }
}
