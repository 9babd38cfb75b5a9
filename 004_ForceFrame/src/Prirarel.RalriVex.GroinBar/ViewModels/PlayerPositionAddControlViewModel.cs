/*
 * Adds a named test position to the test type currently selected in the test context, then returns
 * to the previous view. Save posts the new position through IGroinBarService for the athlete
 * context's selected team region; only when that succeeds is the position added to the local test
 * type, the flattened test types rebuilt and the new position selected. Name is cleared on
 * leaving, and the journal captured on arrival is what GoBack uses.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// Adds a test position to the selected test type (the "+" of the athlete position side bar).
    /// </summary>
    internal class PlayerPositionAddControlViewModel : BindableBase, INavigationAware
    {
        private readonly IGroinBarService groinBarService;
        private readonly GroinBarTestContext groinBarTestContext;
        private readonly AthleteContext userAthleteContext;

        private IRegionNavigationJournal journal;
        private string name;

        public PlayerPositionAddControlViewModel()
        {
            // ObservesProperty re-evaluates CanSave whenever Name changes, so Save is enabled only
            // for a non-blank name.
            this.SaveCommand = new DelegateCommand(this.Save, this.CanSave).ObservesProperty(() => this.Name);
            this.GoBackCommand = new DelegateCommand(this.GoBack);
        }

        public PlayerPositionAddControlViewModel(IGroinBarService groinBarService, GroinBarTestContext groinBarTestContext, AthleteContext userAthleteContext) : this()
        {
            this.groinBarService = groinBarService;
            this.groinBarTestContext = groinBarTestContext;
            this.userAthleteContext = userAthleteContext;
        }

        public string Name
        {
            get => this.name;
            set => this.SetProperty(ref this.name, value);
        }

        /// <summary>
        /// Finds the test type in TestTypes by the Id of the flattened selection; null when nothing
        /// matches or nothing is selected.
        /// </summary>
        public TestTypeWithPositionItem TestType =>
            this.groinBarTestContext?.TestTypes?.FirstOrDefault(t => t.Id == this.groinBarTestContext.FlattenedTestType?.Id);

        public ICommand SaveCommand { get; }

        public ICommand GoBackCommand { get; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.Name = null;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.journal = navigationContext?.NavigationService?.Journal;
            // TestType is computed, so its change is raised on each arrival to refresh the
            // bindings for the current selection.
            this.RaisePropertyChanged(nameof(this.TestType));
            DiagnosticsClient.TrackPageView("PlayerPositionAddControl");
        }

        private bool CanSave()
        {
            return !string.IsNullOrWhiteSpace(this.Name);
        }

        private async void Save()
        {
            var testType = this.TestType;
            if (testType == null)
            {
                return;
            }

            // A new Guid identifies the position, and the name is trimmed, e.g. ' Prone ' is
            // stored as 'Prone'.
            var position = new TestPositionItem { Id = Guid.NewGuid(), TestTypeId = testType.Id, Name = this.Name.Trim() };
            // A failed post is logged and the view stays open, with the local test type unchanged.
            if (!await this.groinBarService.AddTestPositionAsync(this.userAthleteContext.SelectedTeamRegion, testType, position))
            {
                Log.Error($"{nameof(this.Save)}: Failed to Post new Test Position: {position.Name} ({position.Id})");
                return;
            }

            // EnsureTestPositions is called before TestPositions is used, and
            // UpdateFlattenedTestTypes runs before SetFlattenedTestType selects the entry by the
            // test type's and new position's ids.
            testType.EnsureTestPositions();
            testType.TestPositions.Add(position);
            this.groinBarTestContext.UpdateFlattenedTestTypes();
            this.groinBarTestContext.SetFlattenedTestType(testType.Id, position.Id);
            this.GoBack();
        }

        private void GoBack()
        {
            // Does nothing before the first navigation here, when no journal has been captured.
            this.journal?.GoBack();
        }
    }
}
