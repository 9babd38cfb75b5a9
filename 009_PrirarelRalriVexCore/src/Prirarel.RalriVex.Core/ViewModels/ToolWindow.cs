using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Ioc;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// Opens the tool windows of the account and status buttons (response log, data uploader, offline queue): a
    /// window listing the items of its view model's collection.
    /// </summary>
    internal static class ToolWindow
    {
        public static void Show<TViewModel>(string title, string itemsPath, string displayMemberPath, EventHandler closed)
            where TViewModel : class, new()
        {
            var list = new ListBox { DisplayMemberPath = displayMemberPath };
            if (itemsPath != null)
            {
                list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            }

            var window = new Window
            {
                Title = title,
                Width = 800,
                Height = 450,
                Content = list,
                DataContext = ContainerLocator.Container?.Resolve(typeof(TViewModel)) ?? new TViewModel(),
                Owner = Application.Current?.MainWindow
            };
            window.Closed += closed;
            window.Show();
        }
    }
}
