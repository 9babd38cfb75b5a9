/*
 * Backs a sidebar list of test types, each row being a test type paired with one of its positions,
 * and runs the commands that add, edit and delete test types and positions. The context's
 * FlattenedTestTypes flows into AvailableTestTypes, which is combined with SearchText to produce
 * FilteredTestTypes. The selection is kept in step both ways between SelectedTestType and the
 * context's FlattenedTestType. Editing or deleting from a row first checks for other test types
 * with the same name; if there are any, a duplicate picker opens and the Id-based commands act on
 * the entry picked there. Refresh events toggle the loading flag and restore the selection by Id
 * and position Id.
 */
using Environment = System.Environment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.GroinBar.Properties;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TestTypeControlViewModel : BindableBase, INavigationAware
    {
        #region Members 

        private readonly IEventAggregator eventAggregator;
        private readonly AthleteContext userAthleteContext;
        private readonly GroinBarTestContext groinBarTrainingContext;
        private readonly IRegionManager regionManager;
        private readonly IGroinBarService groinBarService;
        /// <summary>
        /// Records which row command opened the duplicate picker: true when it came from edit,
        /// false when it came from delete.
        /// </summary>
        private bool isEditOrDelete;
        #endregion

        #region Public Properties 
        
        /// <summary>
        /// Mirrors the context's FlattenedTestTypes, emitting the whole collection again each time
        /// that property is raised.
        /// </summary>
        public ReadOnlyReactivePropertySlim<ObservableCollection<FlattenedTestTypeWithPositionItem>> AvailableTestTypes { get; }
        public ReadOnlyReactivePropertySlim<ObservableCollection<FlattenedTestTypeWithPositionItem>> FilteredTestTypes { get; }
        public ReactivePropertySlim<FlattenedTestTypeWithPositionItem> SelectedTestType { get; }
        public ReactivePropertySlim<string> SearchText { get; }
        public ReadOnlyReactivePropertySlim<bool> IsTestTypeSelectionEnabled { get; }
        public ReactivePropertySlim<bool> IsLoadingTestTypes { get; }
        /// <summary>
        /// Holds every test type whose name matches the one being edited or deleted;
        /// CheckForDuplicates fills it.
        /// </summary>
        public ReactivePropertySlim<IEnumerable<TestTypeWithPositionItem>> DuplicateTestTypes { get; }
        public ReactivePropertySlim<TestTypeWithPositionItem> SelectedDuplicateTestType { get; }
        public ReactivePropertySlim<bool> ShowDuplicateTestTypes { get; }
        /// <summary>
        /// Id of the test type whose add-position input is open, or Guid.Empty when none is open,
        /// so only one row at a time can be in add-position mode.
        /// </summary>
        public ReactivePropertySlim<Guid> ActiveAddPositionTestTypeId { get; }
        
        public bool IsEditOrDelete
        {
            get => isEditOrDelete;
            private set => this.SetProperty(ref isEditOrDelete, value);
        }

        public ReadOnlyReactivePropertySlim<bool> IsTeamSelected { get; }

        public PopupViewModel PopupViewModel { get; }

        #endregion

        #region Commands

        public ICommand AddNewTestTypeCommand { get; }
        public ICommand ShowTestTypeCommand { get; }
        public ICommand EditTestTypeCommand { get; }
        public ICommand EditTestTypeIdCommand { get; }
        public ICommand DeleteTestTypeCommand { get; }
        public ICommand ActivateAddTestPositionCommand { get; }
        public ICommand CancelAddTestPositionCommand { get; }
        public ICommand AddTestPositionCommand { get; }
        public ICommand DeleteTestPositionCommand { get; }
        public ICommand DeleteTestTypeIdCommand { get; }
        public ICommand NotifyDuplicateTestTypesButtonsCommand { get; }
        public ICommand CloseDuplicateTestTypesSelectionCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the writable properties, the commands and the popup. The properties derived from
        /// the contexts stay null unless the injecting constructor runs.
        /// </summary>
        public TestTypeControlViewModel()
        {
            IsLoadingTestTypes = new ReactivePropertySlim<bool>();
            SearchText = new ReactivePropertySlim<string>();
            DuplicateTestTypes = new ReactivePropertySlim<IEnumerable<TestTypeWithPositionItem>>();
            SelectedDuplicateTestType = new ReactivePropertySlim<TestTypeWithPositionItem>();
            SelectedTestType = new ReactivePropertySlim<FlattenedTestTypeWithPositionItem>();
            ShowDuplicateTestTypes = new ReactivePropertySlim<bool>();
            ActiveAddPositionTestTypeId = new ReactivePropertySlim<Guid>();
            AddNewTestTypeCommand = new DelegateCommand(AddNewTestType);
            ShowTestTypeCommand = new DelegateCommand<FlattenedTestTypeWithPositionItem>(ShowTestType, CanShowTestType);
            EditTestTypeCommand = new DelegateCommand<FlattenedTestTypeWithPositionItem>(EditTestType, CanEditTestType);
            // ObservesProperty makes Prism re-query CanExecute whenever SelectedDuplicateTestType
            // raises a change, so the picker's buttons follow the current pick.
            EditTestTypeIdCommand = new DelegateCommand<Guid?>(EditTestTypeId, CanEditTestTypeId)
                .ObservesProperty(() => SelectedDuplicateTestType);
            DeleteTestTypeCommand = new DelegateCommand<FlattenedTestTypeWithPositionItem>(DeleteTestType, CanDeleteTestType);
            DeleteTestTypeIdCommand = new DelegateCommand<Guid?>(DeleteTestTypeId, CanDeleteTestTypeId)
                .ObservesProperty(() => SelectedDuplicateTestType);
            ActivateAddTestPositionCommand =
                new DelegateCommand<FlattenedTestTypeWithPositionItem>(ActivateAddTestPosition,
                    CanActivateAddTestPosition);
            CancelAddTestPositionCommand =
                new DelegateCommand<FlattenedTestTypeWithPositionItem>(CancelAddTestPosition, CanCancelAddTestPosition);
            // This command has no CanExecute, so AddTestPosition validates the position name
            // itself.
            AddTestPositionCommand = new DelegateCommand<FlattenedTestTypeWithPositionItem>(AddTestPosition);
            DeleteTestPositionCommand = new DelegateCommand<FlattenedTestTypeWithPositionItem>(DeleteTestPosition, CanDeleteTestPosition);
            NotifyDuplicateTestTypesButtonsCommand = new DelegateCommand(NotifyDuplicateTestTypesButtons);
            CloseDuplicateTestTypesSelectionCommand = new DelegateCommand(CloseDuplicateTestTypesSelection);

            PopupViewModel = new PopupViewModel() { OwnerName = nameof(TestTypeControlViewModel) };
        }
        
        /// <summary>
        /// Chains to the parameterless constructor first, so SelectedTestType, SearchText and the
        /// commands exist before the subscriptions below use them.
        /// </summary>
        public TestTypeControlViewModel(
            IEventAggregator eventAggregator,
            IRegionManager regionManager, 
            IGroinBarService groinBarService,
            AthleteContext userAthleteContext, 
            GroinBarTestContext groinBarTrainingContext) 
            : this()
        {
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.groinBarService = groinBarService;
            this.userAthleteContext = userAthleteContext;
            this.groinBarTrainingContext = groinBarTrainingContext;

            AvailableTestTypes = this.groinBarTrainingContext?
                .ObserveProperty(tc => tc.FlattenedTestTypes)
                .ToReadOnlyReactivePropertySlim();

            // The initial value is assigned before the handler is attached, so starting up does
            // not write the same selection back into the context or publish the buttons event.
            SelectedTestType.Value = this.groinBarTrainingContext.FlattenedTestType;
            SelectedTestType.PropertyChanged += SelectedTestTypeChanged_Handler;

            // Any search text that is not whitespace yields a new collection of rows whose names
            // contain it, ignoring case through ToLower; for example "hip" keeps a row named "Hip
            // Flexion". Empty or whitespace text passes the source collection through unchanged.
            FilteredTestTypes = AvailableTestTypes
                .CombineLatest(
                    SearchText,
                    (tt, s) => { 
                        if (string.IsNullOrEmpty(s) == false && !string.IsNullOrWhiteSpace(s) && tt != null)
                        {
                            return new ObservableCollection<FlattenedTestTypeWithPositionItem>(tt
                                .Where(t => t.Name.ToLower().Contains(s.ToLower())));
                        }

                        return tt;
                    }).ToReadOnlyReactivePropertySlim();

            // Each time the filtered list is recomputed, the handler re-selects the row matching
            // the context's selection.
            FilteredTestTypes.PropertyChanged += FilteredTestTypes_PropertyChanged;

            IsTestTypeSelectionEnabled = this.groinBarTrainingContext.ObserveProperty(t => t.IsSelectionEnabled)
                .ToReadOnlyReactivePropertySlim();

            // True while the athlete context has a selected team; the value follows that property
            // as it changes.
            IsTeamSelected = this.userAthleteContext.ObserveProperty(c => c.SelectedTeam)
                .Select(t => t != null)
                .ToReadOnlyReactivePropertySlim();
            // These two subscriptions are the links the finalizer detaches.
            this.groinBarTrainingContext.PropertyChanged += GroinBarTrainingContext_PropertyChanged;
            eventAggregator.GetEvent<TestTypeRefreshEvent>().Subscribe(TestTypeRefreshEvent_Handler);
        }
        
        #endregion 

        #region Destructor

        /// <summary>
        /// Detaches the same handlers the injecting constructor attached. The null checks cover an
        /// instance built with only the parameterless constructor, where those members were never
        /// set.
        /// </summary>
        ~TestTypeControlViewModel()
        {
            if (SelectedTestType != null)
            {
                SelectedTestType.PropertyChanged -= SelectedTestTypeChanged_Handler;
            }

            if (FilteredTestTypes != null)
            {
                FilteredTestTypes.PropertyChanged -= FilteredTestTypes_PropertyChanged;
            }

            if (groinBarTrainingContext != null)
            {
                groinBarTrainingContext.PropertyChanged -= GroinBarTrainingContext_PropertyChanged;
            }

            eventAggregator?.GetEvent<TestTypeRefreshEvent>().Unsubscribe(TestTypeRefreshEvent_Handler);
        }

        #endregion

        #region INavigationAware Methods 

        /// <summary>
        /// async void, so Prism does not await the load. Test types are loaded only when either the
        /// raw list or the flattened list is null or empty; otherwise navigating here reuses what
        /// the context already holds.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            DiagnosticsClient.TrackPageView("TestTypeControl");

            if (
                groinBarTrainingContext.TestTypes?.Any() != true ||
                groinBarTrainingContext.FlattenedTestTypes?.Any() != true)
            {
                await groinBarTrainingContext.LoadTestTypesAsync(true);
            }
        }

        /// <summary>
        /// Returning true makes Prism reuse this same instance on every navigation to the view, so
        /// filter text and selection survive.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion 

        #region Event Handlers

        /// <summary>
        /// Looks for the context's current selection in the new filtered list, matching both Id and
        /// TestPositionId because one test type appears once per position. If the row is filtered
        /// out, SelectedTestType is left as it is.
        /// </summary>
        private void FilteredTestTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (groinBarTrainingContext.FlattenedTestType != null)
            {
                var selectedList = FilteredTestTypes.Value?.FirstOrDefault(t =>
                    t.Id == groinBarTrainingContext.FlattenedTestType.Id &&
                    t.TestPositionId == groinBarTrainingContext.FlattenedTestType.TestPositionId);

                if (selectedList != null)
                {
                    SelectedTestType.Value = selectedList;
                }
            }
        }

        /// <summary>
        /// Carries selection changes made elsewhere into this view model. ReactivePropertySlim's
        /// default mode skips notification for an equal value, so the handler below does not push
        /// the same item back.
        /// </summary>
        private void GroinBarTrainingContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GroinBarTestContext.FlattenedTestType))
            {
                SelectedTestType.Value = groinBarTrainingContext.FlattenedTestType;
            }
        }

        /// <summary>
        /// Handles three cases. A non-null selection is pushed to the context. A null selection is
        /// ignored while the context's selection still exists by Id in the full list, which happens
        /// when filtering hides that row; this path returns before publishing. Otherwise the
        /// context selection is cleared.
        /// </summary>
        private void SelectedTestTypeChanged_Handler(object o, PropertyChangedEventArgs e)
        {
            if (SelectedTestType.Value != null)
            {
                groinBarTrainingContext.SetFlattenedTestType(SelectedTestType.Value);
            }
            else if (
                groinBarTrainingContext.FlattenedTestType != null && 
                groinBarTrainingContext.FlattenedTestTypes?.Any(a =>
                a.Id == groinBarTrainingContext.FlattenedTestType.Id) == true)
            {
                // keep selected test type that missing from filtered list
                return;
            }
            else
            {
                Log.Warning($"Deselecting TestType");
                groinBarTrainingContext.SetFlattenedTestType(null);
            }

            // Published after both the set and the clear paths, so other views can re-evaluate
            // their test buttons.
            eventAggregator.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();
        }
        
        #endregion 

        #region Commands Handlers

        /// <summary>
        /// Navigates without parameters, so the add view opens with no Id and creates a new test
        /// type.
        /// </summary>
        private void AddNewTestType()
        {
            regionManager.RequestNavigate("LeftSideBarRegion", "TestTypeAddControl");
        }

        /// <summary>
        /// For any non-empty Id this is the exact opposite of CanEditTestType: default test types
        /// can only be shown and the others only edited.
        /// </summary>
        private bool CanShowTestType(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            return testTypeItem != null && testTypeItem.Id != Guid.Empty && testTypeItem.IsDefaultGroinBarTestType();
        }

        /// <summary>
        /// Reuses the Id-based navigation directly, skipping the duplicate-name check that
        /// EditTestType runs.
        /// </summary>
        private void ShowTestType(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            EditTestTypeId(testTypeItem.Id);
        }

        private bool CanEditTestType(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            return testTypeItem != null && testTypeItem.Id != Guid.Empty && !testTypeItem.IsDefaultGroinBarTestType();
        }

        /// <summary>
        /// When the name is shared by several test types, the picker is opened instead of
        /// navigating, so the user picks which one; EditTestTypeIdCommand then performs the
        /// navigation.
        /// </summary>
        private void EditTestType(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            if (CheckForDuplicates(testTypeItem.Name))
            {
                IsEditOrDelete = true;
                return;
            }

            EditTestTypeId(testTypeItem.Id);
        }

        private bool CanEditTestTypeId(Guid? testTypeId)
        {
            if (testTypeId.HasValue && testTypeId != Guid.Empty)
            {
                return !testTypeId.Value.IsDefaultGroinBarTestTypeId();
            }
            return false;
        }

        /// <summary>
        /// Closes an open duplicate picker before leaving, then passes the Id under the key "Id",
        /// where the edit view reads which test type to load.
        /// </summary>
        private void EditTestTypeId(Guid? testTypeId)
        {
            if (ShowDuplicateTestTypes.Value)
            {
                CloseDuplicateTestTypesSelection();
            }

            NavigationParameters parameters = new NavigationParameters
            {
                { "Id", testTypeId }
            };

            regionManager.RequestNavigate("LeftSideBarRegion", "TestTypeAddControl", parameters);
        }

        /// <summary>
        /// Only rows without a position (TestPositionId is Guid.Empty) can start adding one, and
        /// not when that test type's input is already active.
        /// </summary>
        private bool CanActivateAddTestPosition(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            return testTypeItem != null && 
                   testTypeItem.TestPositionId == Guid.Empty &&
                   testTypeItem.Id != ActiveAddPositionTestTypeId.Value;
        }

        private void ActivateAddTestPosition(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            // A null item maps to Guid.Empty, which closes any open add-position input.
            ActiveAddPositionTestTypeId.Value = testTypeItem?.Id ?? Guid.Empty;
        }
        private bool CanCancelAddTestPosition(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            return testTypeItem != null && testTypeItem.Id == ActiveAddPositionTestTypeId.Value &&
                   ActiveAddPositionTestTypeId.Value != Guid.Empty;
        }

        private void CancelAddTestPosition(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            ActiveAddPositionTestTypeId.Value = Guid.Empty;
        }

        /// <summary>
        /// Rejects a name that is null, empty or only spaces after trimming; for example "  " is
        /// logged and nothing is saved. The new position Id and its TestTypeId are written onto the
        /// row before the service call.
        /// </summary>
        private async void AddTestPosition(FlattenedTestTypeWithPositionItem testType)
        {
            if (string.IsNullOrEmpty(testType.TestPositionName?.Trim()))
            {
                Log.Error($"{nameof(AddTestPosition)}: Failed to Add TestPosition because name is empty");
                return;
            }

            testType.TestPositionId = Guid.NewGuid();
            testType.TestPosition.TestTypeId = testType.Id;

            Log.Information($"{nameof(AddTestPosition)}: Adding TestPosition [{testType.TestPositionName}] to TestType [{testType}]");

            if (await groinBarService.AddTestPositionAsync(userAthleteContext.SelectedTeamRegion, testType, testType.TestPosition))
            {
                // On success, the in-memory test type in the context also receives the new
                // position. EnsureTestPositions runs before the Add so the list can be appended
                // to, and the flattened rows are then rebuilt from it.
                var updatedTestType = groinBarTrainingContext.TestTypes?
                    .FirstOrDefault(t => t.Id != Guid.Empty && t.Id == testType.Id);

                updatedTestType?.EnsureTestPositions();
                updatedTestType?.TestPositions.Add(testType.TestPosition);

                groinBarTrainingContext.UpdateFlattenedTestTypes();
                // Re-emits the current search text so CombineLatest recomputes FilteredTestTypes
                // over the rebuilt rows.
                SearchText.ForceNotify();

                SelectedTestType.Value = testType;

                PopupViewModel.ShowPopup(Resources.CreateSuccess, false, null, testType);
            }
            else
            {
                Log.Error($"{nameof(AddTestPosition)}: Failed to Add TestPosition {testType.TestPosition.Name} ({testType.TestPosition.Id})");
            }
        }

        private bool CanDeleteTestType(TestTypeItem testTypeItem)
        {
            return testTypeItem != null &&
                   testTypeItem.Id != Guid.Empty &&
                   !testTypeItem.IsDefaultGroinBarTestType();
        }

        /// <summary>
        /// CanExecute is checked again here because a command's Execute can be called without
        /// checking CanExecute first.
        /// </summary>
        private void DeleteTestType(FlattenedTestTypeWithPositionItem testTypeItem)
        {
            if (!CanDeleteTestType(testTypeItem))
            {
                return;
            }

            // As in edit, a shared name opens the duplicate picker instead of deleting, and the
            // flag is set to false to mark the delete path.
            if (CheckForDuplicates(testTypeItem.Name))
            {
                IsEditOrDelete = false;
                return;
            }

            DeleteTestTypeId(testTypeItem.Id);
        }

        private bool CanDeleteTestTypeId(Guid? testTypeId)
        {
            if (testTypeId.HasValue && testTypeId != Guid.Empty)
            {
                return !testTypeId.Value.IsDefaultGroinBarTestTypeId();
            }

            return false;
        }

        /// <summary>
        /// Resolves the test type with LastOrDefault, so when several share an Id the last one is
        /// used for logging and popups. Positions are logged one per line, each prefixed with "- ":
        /// positions A and B produce a new line, then "- A", a new line, then "- B". Deletion goes
        /// through the context rather than the service.
        /// </summary>
        private async void DeleteTestTypeId(Guid? testTypeId)
        {
            if (!CanDeleteTestTypeId(testTypeId))
            {
                return;
            }

            var testTypeWithPosition = groinBarTrainingContext.TestTypes?
                .LastOrDefault(t => t.Id == testTypeId);

            Log.Information($"{nameof(DeleteTestTypeId)}: Deleting Test Type {testTypeWithPosition} with Test Positions: " +
                            $"{Environment.NewLine}- {(testTypeWithPosition.TestPositions==null?string.Empty: string.Join(Environment.NewLine + "- ", testTypeWithPosition.TestPositions))}");
            
            if (await groinBarTrainingContext.DeleteTestTypeIdAsync(testTypeId))
            {
                // Re-runs the filter over the list the context holds after the deletion, then
                // closes the picker if the delete came from there.
                SearchText.ForceNotify();

                if (ShowDuplicateTestTypes.Value)
                {
                    CloseDuplicateTestTypesSelection();
                }

                // The first argument is a popup key string; the test type's name and Id follow as
                // extra arguments.
                PopupViewModel.ShowPopup("DeleteTestTypeSuccess", true, null, testTypeWithPosition.Name, testTypeWithPosition.Id);
            }
            else
            {
                Log.Error($"{nameof(DeleteTestType)}: Failed to Delete {testTypeWithPosition.Name} ({testTypeWithPosition.Id})");
                PopupViewModel.ShowPopup("DeleteTestTypeError", true, null, testTypeWithPosition.Name, testTypeWithPosition.Id);
            }
        }

        /// <summary>
        /// Forces both Id-based commands to re-query CanExecute against the current command
        /// parameter, for example after the picker's list or selection changes.
        /// </summary>
        private void NotifyDuplicateTestTypesButtons()
        {
            ((DelegateCommand<Guid?>)DeleteTestTypeIdCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<Guid?>)EditTestTypeIdCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Compares names across the raw TestTypes, ignoring case, so "Squeeze" and "SQUEEZE" count
        /// as duplicates. More than one match opens the picker with no entry selected. The stored
        /// value is the Where query itself, so each enumeration reads the context's current
        /// TestTypes.
        /// </summary>
        private bool CheckForDuplicates(string name)
        {
            var duplicates = groinBarTrainingContext.TestTypes?
                .Where(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (duplicates?.Count() > 1)
            {
                DuplicateTestTypes.Value = duplicates;
                ShowDuplicateTestTypes.Value = true;
                SelectedDuplicateTestType.Value = null;
                NotifyDuplicateTestTypesButtons();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides the picker and drops its selection, which also re-queries the observed Id
        /// commands.
        /// </summary>
        private void CloseDuplicateTestTypesSelection()
        {
            ShowDuplicateTestTypes.Value = false;
            SelectedDuplicateTestType.Value = null;
        }

        /// <summary>
        /// Needs a row with a real test type and a real position. Positions on default test types
        /// can be deleted only when their Id passes IsCustomGroinBarTestId or IsDynoTestId.
        /// </summary>
        private bool CanDeleteTestPosition(FlattenedTestTypeWithPositionItem testTypeWithPosition)
        {
            return testTypeWithPosition != null &&
                   testTypeWithPosition.Id != Guid.Empty &&
                   testTypeWithPosition.TestPositionId != Guid.Empty &&
                   (!testTypeWithPosition.IsDefaultGroinBarTestType() ||
                    testTypeWithPosition.Id.IsCustomGroinBarTestId() ||
                    testTypeWithPosition.Id.IsDynoTestId());
        }

        /// <summary>
        /// Deletes through the service first. Only on success is the position removed from the
        /// context's in-memory test type and the flattened rows rebuilt.
        /// </summary>
        private async void DeleteTestPosition(FlattenedTestTypeWithPositionItem testTypeWithPosition)
        {
            Log.Information($"{nameof(DeleteTestPosition)}: Deleting TestPosition [{testTypeWithPosition.TestPositionName}] in TestType [{testTypeWithPosition}]");

            if (await groinBarService.DeleteTestPositionAsync( 
                userAthleteContext.SelectedTeamRegion,
                testTypeWithPosition,
                testTypeWithPosition.TestPosition))
            {
                var updatedTestType = groinBarTrainingContext.TestTypes?
                    .FirstOrDefault(t => t.Id == testTypeWithPosition.Id);
                var deleteTestPosition =
                    updatedTestType?.TestPositions?.FirstOrDefault(p => p.Id ==
                                                                        testTypeWithPosition.TestPositionId);

                updatedTestType?.TestPositions?.Remove(deleteTestPosition);

                groinBarTrainingContext.UpdateFlattenedTestTypes();

                // If the context's selection pointed at the deleted position, it is cleared so
                // nothing refers to a row that no longer exists.
                if (groinBarTrainingContext.FlattenedTestType != null && 
                    groinBarTrainingContext.FlattenedTestType.TestPositionId == testTypeWithPosition.TestPositionId)
                {
                    groinBarTrainingContext.SetFlattenedTestType(null);
                }

                PopupViewModel.ShowPopup("DeleteTestTypePositionSuccess", true, null, 
                    testTypeWithPosition.Name, testTypeWithPosition.TestPositionName);
            }
            else
            {
                PopupViewModel.ShowPopup("DeleteTestTypePositionError", true, null, 
                    testTypeWithPosition.Name, testTypeWithPosition.TestPositionName);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A false argument means a refresh is running and sets the loading flag. A true argument
        /// ends loading and re-selects the same Id and position in AvailableTestTypes (the
        /// unfiltered list), so the selection refers to a refreshed row.
        /// </summary>
        private void TestTypeRefreshEvent_Handler(bool isRefreshFinished)
        {
            IsLoadingTestTypes.Value = !isRefreshFinished;

            if (isRefreshFinished)
            {
                var previousSelectedTestType = SelectedTestType.Value;
                // Clearing first makes the later assignment raise a change even when the re-found
                // row equals the previous value. If no row matches any more, FirstOrDefault
                // returns null and the selection stays cleared.
                SelectedTestType.Value = null;

                if (previousSelectedTestType != null)
                {
                    SelectedTestType.Value = AvailableTestTypes.Value?.FirstOrDefault(t =>
                        previousSelectedTestType.Id == t.Id &&
                        previousSelectedTestType.TestPositionId == t.TestPositionId);
                }

                // Re-applies the current search to the refreshed list.
                SearchText.ForceNotify();
            }
        }
        
        #endregion
    }
}
