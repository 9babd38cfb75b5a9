using System;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// AthleteGroupEditorControlViewModel
    /// </summary>
    internal class AthleteGroupEditorControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The userAthleteContext
        /// </summary>
        private readonly AthleteContext userAthleteContext;
        /// <summary>
        /// The event aggregator
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private IRegionNavigationJournal journal;
        private AthleteGroupItem model;
        private AthleteGroupItem group;

        /// <summary>
        /// Initializes a new instance of the AthleteGroupEditorControlViewModel class.
        /// </summary>
        public AthleteGroupEditorControlViewModel()
        {
            GoBackCommand = new DelegateCommand(
                GoBack,
                CanGoBack
                ).ObservesProperty(() => Journal);

            SaveCommand = new DelegateCommand(
                Save,
                CanSave
                ).ObservesProperty(() => Group)
                .ObservesProperty(() => Group.Name);

        }

        /// <summary>
        /// Initializes a new instance of the AthleteGroupEditorControlViewModel class.
        /// </summary>
        /// <param name="userAthleteContext">The userAthleteContext.</param>
        /// <param name="eventAggregator">event aggregator</param>
        public AthleteGroupEditorControlViewModel(AthleteContext userAthleteContext,
            IEventAggregator eventAggregator)
            : this()
        {
            this.userAthleteContext = userAthleteContext;
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        /// model
        /// </summary>
        public AthleteGroupItem Model
        {
            get => model;
            private set => SetProperty(ref model, value);
        }
        /// <summary>
        /// group
        /// </summary>
        public AthleteGroupItem Group
        {
            get => group;
            set => SetProperty(ref group, value);
        }
        public IRegionNavigationJournal Journal
        {
            get => journal;
            set => SetProperty(ref journal, value);
        }

        /// <summary>
        /// Gets the go back command.
        /// </summary>
        /// <value>
        /// The go back command.
        /// </value>
        public ICommand GoBackCommand { get; private set; }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// IsNavigationTarget
        /// </summary>
        /// <param name="navigationContext">navigationContext</param>
        /// <returns>bool</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// OnNavigatedFrom
        /// </summary>
        /// <param name="navigationContext">navigationContext</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Clear();
        }

        /// <summary>
        /// OnNavigatedTo
        /// </summary>
        /// <param name="navigationContext">navigationContext</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("AthleteGroupEditorControl");

            Journal = navigationContext.NavigationService.Journal;
            Guid? id = null;
            if (navigationContext.Parameters.ContainsKey("Id"))
            {
                id = navigationContext.Parameters["Id"] as Guid?;
            }
            Initialize(id);
        }

        /// <summary>
        /// Initializes the Edit Athlete Group screen.
        /// </summary>
        /// <param name="id">id of the athlete group</param>
        private void Initialize(Guid? id = default)
        {
            if (id == null || id == Guid.Empty)
            {
                Model = null;
                return;
            }

            Model = userAthleteContext.AthleteGroups
                ?.FirstOrDefault(g => g.Id == id);
            Group = Model == null ? new AthleteGroupItem() : new AthleteGroupItem(Model);
        }

        private void Clear()
        {
            Model = null;
            Group = null;
        }

        private bool CanSave() => !string.IsNullOrEmpty(Group?.Name?.Trim()) && Group.Id != Guid.Empty;

        private async void Save()
        {
            if (await userAthleteContext.RenameAthleteGroup(Group, null))
            {
                GoBack();
            }
            else
            {
                eventAggregator.GetEvent<LeftBarPopupEvent>().Publish(("EditGroupError", true, null, null));
            }
        }

        private bool CanGoBack() => Journal?.CanGoBack ?? false;

        private void GoBack() => Journal.GoBack();
    }
}
