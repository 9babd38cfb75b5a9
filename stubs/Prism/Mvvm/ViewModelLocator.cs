// Stands in for Prism (Prism.Wpf): Prism.Mvvm.ViewModelLocator, written from this code's callers (XAML
// prism:ViewModelLocator.AutoWireViewModel="True"): the view gets its view model (ViewModelLocationProvider),
// resolved from the container.
using System;
using System.ComponentModel;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    /// <summary>
    /// When true outside design mode, it gives the view its view model as DataContext, from the
    /// container or else constructed.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, AutoWireViewModelChanged));

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || DesignerProperties.GetIsInDesignMode(d) || !(d is FrameworkElement view))
            {
                return;
            }

            var viewModelType = ViewModelLocationProvider.GetViewModelType(view.GetType());
            if (viewModelType != null)
            {
                view.DataContext = ContainerLocator.Container?.Resolve(viewModelType) ?? Activator.CreateInstance(viewModelType);
            }
        }
    }
}
