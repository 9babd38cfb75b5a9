// Stands in for Prism (Prism.Core): Prism.Mvvm.ViewModelLocationProvider, written from this code's callers: the view
// model type of a view, by convention (Views.X -> ViewModels.XViewModel in the view's assembly) unless
// Register<TView, TViewModel>() named another (e.g. one the core holds for both programs).
using System;
using System.Collections.Generic;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> Registered = new Dictionary<Type, Type>();

        public static void Register<TView, TViewModel>() => Registered[typeof(TView)] = typeof(TViewModel);

        public static Type GetViewModelType(Type viewType)
        {
            if (Registered.TryGetValue(viewType, out var viewModelType))
            {
                return viewModelType;
            }

            var viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.")
                + (viewType.Name.EndsWith("View") ? "Model" : "ViewModel");
            return viewType.Assembly.GetType(viewModelName);
        }
    }
}
