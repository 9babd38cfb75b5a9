// Stands in for Prism (Prism.Wpf): Prism.Regions IRegion/Region (a region shown by one ContentControl: one active
// view at a time), IViewsCollection, IRegionNavigationService/RegionNavigationService, written from this code's callers.
// Views are plain objects here: nothing in this file touches WPF.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }

    public interface IRegion
    {
        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionNavigationService NavigationService { get; }

        void Add(object view);

        void RemoveAll();

        void Activate(object view);
    }

    public interface IRegionNavigationService
    {
        IRegionNavigationJournal Journal { get; }

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();

        public Region(IContainerProvider containerProvider)
        {
            this.NavigationService = new RegionNavigationService(this, containerProvider);
        }

        public IViewsCollection Views => this.views;

        public IViewsCollection ActiveViews => this.activeViews;

        public IRegionNavigationService NavigationService { get; }

        public void Add(object view)
        {
            this.views.Add(view);
            if (this.activeViews.Count == 0)
            {
                this.Activate(view);
            }
        }

        public void RemoveAll()
        {
            this.activeViews.Clear();
            this.views.Clear();
        }

        public void Activate(object view)
        {
            if (this.activeViews.Contains(view))
            {
                return;
            }

            this.activeViews.Clear();
            this.activeViews.Add(view);
        }
    }

    /// <summary>
    /// Navigates a region to a view by name: tells the active views they are left, takes the view of that name already
    /// in the region that accepts the target (IsNavigationTarget) or resolves a new one from the container under that
    /// name, activates it, records the journal and tells the view (or its view model) it is navigated to.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IContainerProvider containerProvider;
        private readonly RegionNavigationJournal journal;

        public RegionNavigationService(IRegion region, IContainerProvider containerProvider)
        {
            this.Region = region;
            this.containerProvider = containerProvider;
            this.journal = new RegionNavigationJournal(this);
        }

        public IRegion Region { get; }

        public IRegionNavigationJournal Journal => this.journal;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var navigationContext = new NavigationContext(this, target, navigationParameters);
            try
            {
                foreach (var activeView in this.Region.ActiveViews.ToArray())
                {
                    MvvmHelpers.ViewAndViewModelAction<INavigationAware>(activeView, n => n.OnNavigatedFrom(navigationContext));
                }

                var view = this.LoadContent(target.OriginalString, navigationContext);
                this.Region.Activate(view);
                this.journal.RecordNavigation(navigationContext);
                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, n => n.OnNavigatedTo(navigationContext));
                navigationCallback(new NavigationResult(true));
            }
            catch (Exception)
            {
                navigationCallback(new NavigationResult(false));
            }
        }

        private object LoadContent(string viewName, NavigationContext navigationContext)
        {
            var view = this.Region.Views
                .Where(v => v.GetType().Name == viewName || v.GetType().FullName == viewName)
                .FirstOrDefault(v => AcceptsTarget(v, navigationContext) && AcceptsTarget(MvvmHelpers.GetDataContext(v), navigationContext));
            if (view == null)
            {
                view = this.containerProvider.Resolve(typeof(object), viewName);
                this.Region.Add(view);
            }

            return view;
        }

        private static bool AcceptsTarget(object viewOrViewModel, NavigationContext navigationContext)
        {
            return !(viewOrViewModel is INavigationAware navigationAware) || navigationAware.IsNavigationTarget(navigationContext);
        }
    }
}
