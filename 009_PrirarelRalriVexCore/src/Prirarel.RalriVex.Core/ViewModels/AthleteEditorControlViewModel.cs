/*
 * The view model starts with no athlete, so Save is disabled until OnNavigatedTo loads the detail
 * asynchronously. It then wraps an existing athlete in a new AthleteDetail, or builds a new one
 * for the team given in the navigation parameters. Save refuses an athlete whose Error text is not
 * empty and returns to the previous page only when AddAthleteAsync succeeds. Leaving the page
 * clears the athlete and the journal, so a late Save or Cancel does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// Adds an athlete to the selected team, or edits one (AthleteControl navigates here with SelectedTeamId and, to
    /// edit, the athlete's Id): the view edits a copy, Save hands it to the athlete context; Save and Cancel go back.
    /// </summary>
    internal class AthleteEditorControlViewModel : BindableBase, INavigationAware
    {
        private readonly AthleteContext athleteContext;
        private IRegionNavigationJournal journal;
        private AthleteDetail athlete;

        public AthleteEditorControlViewModel()
        {
            // ObservesProperty re-runs CanSave whenever Athlete changes, so Save turns on once the
            // load sets it and off again when navigation away clears it.
            SaveCommand = new DelegateCommand(Save, CanSave).ObservesProperty(() => Athlete);
            CancelCommand = new DelegateCommand(GoBack);
        }

        /// <summary>
        /// With the parameterless constructor, athleteContext stays null.
        /// </summary>
        public AthleteEditorControlViewModel(AthleteContext athleteContext)
            : this()
        {
            this.athleteContext = athleteContext;
        }

        public AthleteDetail Athlete
        {
            get => athlete;
            private set => SetProperty(ref athlete, value);
        }

        public IReadOnlyList<Sex> Sexes { get; } = Enum.GetValues(typeof(Sex)).Cast<Sex>().ToList();

        public IReadOnlyList<Sport> Sports { get; } = Enum.GetValues(typeof(Sport)).Cast<Sport>().ToList();

        public ICommand SaveCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Returning true lets navigation reuse this instance, so OnNavigatedTo must reset all
        /// per-visit state.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clearing Athlete disables Save through the observed property.
            Athlete = null;
            journal = null;
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("AthleteEditorControl");
            // The journal is kept so that Save and Cancel can go back.
            journal = navigationContext.NavigationService.Journal;

            // OnNavigatedTo is async void: Athlete stays null until this await completes, and any
            // exception here is not returned to the navigation caller.
            var existing = await athleteContext.GetAthleteDetailAsync(navigationContext.GetParameter<Guid>(nameof(AthleteListItem.Id)));
            // A new athlete starts with an empty group list instead of null.
            Athlete = existing != null
                ? new AthleteDetail(existing)
                : new AthleteDetail { TeamId = navigationContext.GetParameter<Guid>(nameof(AthleteContext.SelectedTeamId)), AthleteGroups = new List<Guid>() };
        }

        private bool CanSave() => Athlete != null;

        private async void Save()
        {
            // When validation reports an error, nothing is saved and the page stays open.
            if (!string.IsNullOrEmpty(Athlete.Error))
            {
                return;
            }

            // The page goes back only on success; on failure the edits stay on screen.
            if (await athleteContext.AddAthleteAsync(Athlete, true))
            {
                GoBack();
            }
        }

        /// <summary>
        /// After OnNavigatedFrom the journal is null, so this does nothing.
        /// </summary>
        private void GoBack() => journal?.GoBack();
    }
}
