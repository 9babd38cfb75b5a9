/*
 * Navigation target for a web page view: it reads Title and Uri from the navigation parameters,
 * keeps an editable copy of the address in EditUri, and commits that copy back to Uri when
 * SetUriCommand runs. Leaving the view, or unloading it, clears the address and title. Cancel
 * closes the dialog through the dialog service.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class EmbeddedBrowserControlViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;
        private readonly IDialogService dialogService;

        public EmbeddedBrowserControlViewModel()
        {
            SetUriCommand = new DelegateCommand(SetUri);
            CancelCommand = new DelegateCommand(Cancel);
            UnloadedCommand = new DelegateCommand(Unloaded);
        }

        public EmbeddedBrowserControlViewModel(IRegionManager regionManager, IDialogService dialogService)
            : this()
        {
            this.regionManager = regionManager;
            this.dialogService = dialogService;
        }

        private string title;

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        private string uri;

        public string Uri
        {
            get { return uri; }
            set
            {
                // Each actual change of Uri resets EditUri to it (empty for null), so the edit box
                // shows the current address and unsaved edits are dropped.
                SetProperty(ref uri, value, () => { EditUri = Uri ?? string.Empty; });
            }
        }

        private string editUri;

        public string EditUri
        {
            get { return editUri; }
            set { SetProperty(ref editUri, value); }
        }

        public ICommand SetUriCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand UnloadedCommand { get; private set; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing parameter leaves the local null; the page view is then tracked with
            // nothing after the dash.
            navigationContext.Parameters.TryGetValue("Title", out string title);
            navigationContext.Parameters.TryGetValue("Uri", out string uri);

            DiagnosticsClient.TrackPageView("EmbeddedBrowserControl - " + uri);

            Title = title;
            // Blank or whitespace-only addresses are stored as null.
            Uri = string.IsNullOrWhiteSpace(uri) ? null : uri;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for every navigation to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Clear();
        }

        private void SetUri()
        {
            try
            {
                // Whitespace-only input clears the address; if the assignment throws, for example
                // from a PropertyChanged subscriber, the address is set to null instead.
                Uri = string.IsNullOrWhiteSpace(EditUri) ? null : EditUri;
            }
            catch (Exception)
            {
                Uri = null;
            }
        }

        private void Unloaded()
        {
            Clear();
        }


        private void Cancel()
        {
            dialogService.CloseDialog();
        }

        private void Clear()
        {
            // Setting Uri to null also resets EditUri to empty through the Uri setter's callback.
            Uri = null;
            Title = string.Empty;
        }
    }
}
