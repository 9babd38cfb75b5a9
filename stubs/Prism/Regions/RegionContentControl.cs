// Stands in for Prism (Prism.Wpf): the ContentControl region adapter behind the attached RegionManager.RegionName,
// written from this code's callers: the ContentControl shows the region's active view (of the application's
// IRegionManager, from ContainerLocator); the last ContentControl named for a region shows it.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    internal static class RegionContentControl
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionContentControl), new PropertyMetadata(null, RegionNameChanged));

        private static readonly Dictionary<IRegion, ContentControl> Shown = new Dictionary<IRegion, ContentControl>();

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var regionManager = ContainerLocator.Container?.Resolve<IRegionManager>();
            if (regionManager == null || DesignerProperties.GetIsInDesignMode(d) || !(d is ContentControl control) || e.NewValue == null)
            {
                return;
            }

            var region = regionManager.Regions[(string)e.NewValue];
            if (Shown.TryGetValue(region, out var previous))
            {
                previous.Content = null;
            }
            else
            {
                region.ActiveViews.CollectionChanged += (sender, args) => Show(region);
            }

            Shown[region] = control;
            Show(region);
        }

        private static void Show(IRegion region) => Shown[region].Content = region.ActiveViews.FirstOrDefault();
    }
}
