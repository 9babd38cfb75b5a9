/*
 * Opens a hub video page for an exercise configuration in a browser. On navigation it stores the
 * journal and the configuration, loads the stored auto-play setting (default true) and then the
 * current environment. A change of either the configuration or the environment recomputes
 * HubPlayerAddress from both. A new address resets hasPlayed and, when auto-play is on and the
 * address is a valid URI, opens the browser once. Toggling IsAutoPlay saves the setting and runs
 * the same check. Cancel steps back in the navigation journal when it can, and otherwise closes
 * the dialog.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class ExerciseConfigVideoControlViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;
        private readonly IConfigurationService configurationService;
        private readonly IDialogService dialogService;
        private readonly IBrowserService browserService;
        private readonly IStorageService storageService;

        public ExerciseConfigVideoControlViewModel()
        {
            HubPlayerCommand = new DelegateCommand(HubPlayer, CanHubPlayer)
                    .ObservesProperty(() => HubPlayerAddress);
            CancelCommand = new DelegateCommand(Cancel);
            UnloadedCommand = new DelegateCommand(Unloaded);
        }

        public ExerciseConfigVideoControlViewModel(
            IRegionManager regionManager,
            IConfigurationService configurationService,
            IDialogService dialogService,
            IBrowserService browserService,
            IStorageService storageService)
            : this()
        {
            this.regionManager = regionManager;
            this.configurationService = configurationService;
            this.dialogService = dialogService;
            this.browserService = browserService;
            this.storageService = storageService;
        }

        private IRegionNavigationJournal journal;

        public IRegionNavigationJournal Journal
        {
            get { return journal; }
            private set { SetProperty(ref journal, value); }
        }

        private Models.Environment environment;

        public Models.Environment Environment
        {
            get { return environment; }
            private set
            {
                // Only an actual change recomputes the address; setting the same environment does
                // nothing.
                SetProperty(ref environment, value, () => { UpdateHubPlayerAddress(); });
            }
        }

        private ExerciseConfig exerciseConfig;

        public ExerciseConfig ExerciseConfig
        {
            get { return exerciseConfig; }
            private set
            {
                SetProperty(ref exerciseConfig, value, () => { UpdateHubPlayerAddress(); });
            }
        }

        private string hubPlayerAddress;

        public string HubPlayerAddress
        {
            get { return hubPlayerAddress; }
            private set
            {
                // An unchanged address returns early, so it neither resets hasPlayed nor triggers
                // auto-play again.
                if (!SetProperty(ref hubPlayerAddress, value))
                    return;

                hasPlayed = false;

                CheckAutoPlay();
            }
        }

        private bool isAutoPlay;

        public bool IsAutoPlay
        {
            get { return isAutoPlay; }
            set
            {
                if (!SetProperty(ref isAutoPlay, value))
                    return;

                // Saved under the same key that OnNavigatedTo reads; turning auto-play on then
                // plays right away if there is a valid, unplayed address.
                storageService.SetSettings("AutoPlayVideo", value);

                CheckAutoPlay();
            }
        }

        public ICommand HubPlayerCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand UnloadedCommand { get; }

        /// <summary>
        /// Stops auto-play from reopening the same address; HubPlayer sets it, and a new address,
        /// navigation or Clear resets it.
        /// </summary>
        private bool hasPlayed;

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            navigationContext.Parameters.TryGetValue("ExerciseConfig", out ExerciseConfig exerciseConfig);

            DiagnosticsClient.TrackPageView($"ExerciseConfigVideoControl - {exerciseConfig}");

            Journal = navigationContext.NavigationService.Journal;
            // The address is computed here with whatever Environment holds, and computed again
            // once the awaited environment arrives; only a change of address can start auto-play.
            ExerciseConfig = exerciseConfig;

            hasPlayed = false;

            // The awaits run in order: auto-play is set before the environment, so the
            // environment's address change is what usually opens the browser when the stored
            // setting is on.
            IsAutoPlay = await storageService.RetrieveSettingAsync<bool>("AutoPlayVideo", true);
            Environment = await configurationService.CurrentEnvironmentAsync();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // With no journal, a later Cancel falls back to closing the dialog.
            Journal = null;
            Clear();
        }

        private void UpdateHubPlayerAddress()
        {
            // A null configuration yields a null address, which CanHubPlayer rejects.
            HubPlayerAddress = ExerciseConfig?.GetHubVideoPageUri(Environment);
        }

        private void CheckAutoPlay()
        {
            if (!hasPlayed && IsAutoPlay && CanHubPlayer())
            {
                HubPlayer();
            }
        }

        private bool CanHubPlayer()
        {
            // Needs a browser service and an address that StringUtils.IsValidUri accepts.
            return browserService != null && StringUtils.IsValidUri(HubPlayerAddress);
        }

        private void HubPlayer()
        {
            // Marked before the browser opens so CheckAutoPlay will not open the same address
            // again.
            hasPlayed = true;

            browserService?.ShowBrowser(HubPlayerAddress);
        }

        private void Unloaded()
        {
            Clear();
        }

        private void Cancel()
        {
            if (Journal?.CanGoBack ?? false)
            {
                Journal.GoBack();
            }
            else
            {
                dialogService.CloseDialog();
            }
        }

        private void Clear()
        {
            // Both setters recompute the address, which becomes null because the configuration is
            // null.
            ExerciseConfig = null;
            Environment = null;
            hasPlayed = false;
        }
    }
}
