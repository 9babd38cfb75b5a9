// Stands in for Prism (Prism.Wpf): Prism.Regions IRegionManager/RegionManager and IRegionCollection, written from this
// code's callers (RequestNavigate(region, view[, parameters]), Regions[name]). A region is made on first use of its
// name, so that navigation works the same before (or without) the ContentControl that shows it; the attached
// property RegionManager.RegionName (XAML) binds a ContentControl to the region of that name through
// RegionContentControl, so that using RegionManager from code touches no WPF type.
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        public RegionManager(IContainerProvider containerProvider)
        {
            this.Regions = new RegionCollection(containerProvider);
        }

        public IRegionCollection Regions { get; }

        public void RequestNavigate(string regionName, string source)
        {
            this.RequestNavigate(regionName, source, null);
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            this.Regions[regionName].NavigationService.RequestNavigate(new Uri(source, UriKind.RelativeOrAbsolute), _ => { }, navigationParameters);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => RegionContentControl.SetRegionName(regionTarget, regionName);

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();
            private readonly IContainerProvider containerProvider;

            public RegionCollection(IContainerProvider containerProvider)
            {
                this.containerProvider = containerProvider;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    lock (this.regions)
                    {
                        if (!this.regions.TryGetValue(regionName, out var region))
                        {
                            region = new Region(this.containerProvider);
                            this.regions[regionName] = region;
                        }

                        return region;
                    }
                }
            }
        }
    }
}
