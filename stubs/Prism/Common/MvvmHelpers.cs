// Stands in for Prism (Prism.Wpf): Prism.Common.MvvmHelpers, written from what navigation needs: acts on a view
// and on its view model (its DataContext, read by reflection so that plain objects serve as views off WPF).
using System;

namespace Prism.Common
{
    public static class MvvmHelpers
    {
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }

            if (GetDataContext(view) is T viewModelAsT && !ReferenceEquals(viewModelAsT, view))
            {
                action(viewModelAsT);
            }
        }

        public static object GetDataContext(object view) => view?.GetType().GetProperty("DataContext")?.GetValue(view);
    }
}
