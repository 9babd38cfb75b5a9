// Stands in for Prism (Prism.Wpf): Prism.Regions navigation types (INavigationAware, NavigationContext,
// NavigationParameters, NavigationResult, IRegionNavigationJournal), written from this code's callers.
using System;
using System.Collections.Generic;
using Prism.Common;

namespace Prism.Regions
{
    /// <summary>
    /// These are navigation types with a journal that only goes back; it records each navigation
    /// except those made while going back.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : ParametersBase
    {
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters parameters)
        {
            this.NavigationService = navigationService;
            this.Uri = uri;
            // Only the passed parameters are kept, whereas Prism's NavigationContext also adds
            // those in the Uri's query string.
            this.Parameters = parameters ?? new NavigationParameters();
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(bool? result)
        {
            this.Result = result;
        }

        public bool? Result { get; }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        void GoBack();
    }

    /// <summary>The region's history: each navigation is recorded; GoBack navigates to the previous entry again.</summary>
    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<NavigationContext> backStack = new Stack<NavigationContext>();
        private readonly IRegionNavigationService navigationService;
        private NavigationContext currentEntry;
        private bool isNavigatingBack;

        public RegionNavigationJournal(IRegionNavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public bool CanGoBack => this.backStack.Count > 0;

        public void GoBack()
        {
            if (!this.CanGoBack)
            {
                return;
            }

            var entry = this.backStack.Peek();
            this.isNavigatingBack = true;
            try
            {
                this.navigationService.RequestNavigate(entry.Uri, result =>
                {
                    if (result.Result == true)
                    {
                        // The entry being left is dropped, whereas Prism's journal keeps it for
                        // GoForward, which this stub lacks.
                        this.backStack.Pop();
                        this.currentEntry = entry;
                    }
                }, entry.Parameters);
            }
            finally
            {
                this.isNavigatingBack = false;
            }
        }

        public void RecordNavigation(NavigationContext entry)
        {
            if (this.isNavigatingBack)
            {
                return;
            }

            if (this.currentEntry != null)
            {
                this.backStack.Push(this.currentEntry);
            }

            this.currentEntry = entry;
        }
    }
}
