/*
 * Edits or creates a test type and its test positions inside a Prism navigation region. On
 * navigation it reads an "Id" parameter. An empty Guid, or an Id not found in the context's
 * TestTypes, means add mode. Otherwise the matching entry becomes the model, and a new TestType is
 * built from it. The edited TestType always ends with a placeholder position whose Id is
 * Guid.Empty; typing a name into it gives it a real Id and appends a fresh placeholder. Confirm
 * must validate and check for duplicate names before Save can post new positions, delete removed
 * ones, post the test type, update the context list and navigate back.
 */
using Environment = System.Environment;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;
using Unity;
using Prism;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TestTypeAddControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Static read-only list of the two bool choices, in the order true then false.
        /// </summary>
        public static IReadOnlyCollection<bool> AreActiveSelections { get; } = new List<bool> { true, false }.AsReadOnly();

        private readonly IGroinBarService groinBarService;
        private readonly GroinBarTestContext groinBarTestContext;
        private readonly AthleteContext userAthleteContext;

        /// <summary>
        /// Positions the user removed locally through DeleteTestPositionCommand; Save sends each
        /// one as a delete, and Reset clears the list.
        /// </summary>
        private readonly List<TestPositionItem> testPositionsToDelete;

        private IRegionNavigationJournal journal;
        /// <summary>
        /// The context entry being edited, or null in add mode; IsAdd and IsEdit derive from it,
        /// and Save compares position Ids against it to decide which positions are new.
        /// </summary>
        private TestTypeWithPositionItem model;

        private TestTypeWithPositionItem testType;
        private string duplicatePositions;
        private bool isReadOnly = true;
        private bool isConfirmed;

        public PopupViewModel PopupViewModel { get; } = new PopupViewModel();

        public ICommand ConfirmCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand GoBackCommand { get; private set; }

        public ICommand DeleteTestPositionCommand { get; private set; }

        private IRegionNavigationJournal Journal
        {
            get { return journal; }
            set { SetProperty(ref journal, value); }
        }

        public TestTypeWithPositionItem TestType
        {
            get { return testType; }
            set { SetProperty(ref testType, value); }
        }

        public bool IsEdit => model != null;

        public bool IsAdd => model == null;

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            // IsConfirmed's getter reads isReadOnly, so a change here must also notify IsConfirmed
            // and the commands observing it.
            set { if (SetProperty(ref isReadOnly, value)) RaisePropertyChanged(nameof(IsConfirmed)); }
        }

        private void SetModel(TestTypeWithPositionItem model)
        {
            // IsAdd and IsEdit are computed from model and have no setters, so both are raised by
            // hand whenever model changes.
            this.model = model; RaisePropertyChanged(nameof(IsAdd)); RaisePropertyChanged(nameof(IsEdit));
        }

        public bool IsConfirmed
        {
            // Read-only forces IsConfirmed to true, which makes CanConfirm false; CanSave is false
            // too because it requires !IsReadOnly, so both buttons are disabled.
            get { return isConfirmed || isReadOnly; }
            set { SetProperty(ref isConfirmed, value); }
        }

        public bool SupportMultipleLanguages => false;

        public string DuplicatePositions
        {
            get { return duplicatePositions; }
            set { SetProperty(ref duplicatePositions, value); }
        }

        public TestTypeAddControlViewModel()
        {
            isReadOnly = true;
            isConfirmed = false;
            testPositionsToDelete = new List<TestPositionItem>();
            ConfirmCommand = new DelegateCommand(Confirm, CanConfirm).ObservesProperty<bool>(() => IsConfirmed);
            SaveCommand = new DelegateCommand(Save, CanSave).ObservesProperty<bool>(() => IsConfirmed);
            GoBackCommand = new DelegateCommand(GoBack, CanGoBack).ObservesProperty(() => Journal);
            // Observing TestType matters because the name handler raises TestType after promoting
            // the placeholder, which re-queries CanDeleteTestPosition so the newly named row
            // becomes deletable.
            DeleteTestPositionCommand = new DelegateCommand<TestPositionItem>(DeleteTestPosition, CanDeleteTestPosition).ObservesProperty(() => TestType);
            PopupViewModel.OwnerName = nameof(TestTypeAddControlViewModel);
        }

        /// <summary>
        /// Chains to the parameterless constructor so commands and the delete list exist before the
        /// services are stored.
        /// </summary>
        public TestTypeAddControlViewModel(IGroinBarService groinBarService, GroinBarTestContext groinBarTestContext, AthleteContext userAthleteContext) : this()
        {
            this.groinBarService = groinBarService;
            this.groinBarTestContext = groinBarTestContext;
            this.userAthleteContext = userAthleteContext;
        }

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Reset();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing navigation service leaves Journal null, which keeps GoBackCommand disabled
            // and makes GoBack a no-op.
            Journal = navigationContext?.NavigationService?.Journal;
            // Get Model to Edit (existing TestType that was copied and is not Flattened in the Context)
            Guid id = navigationContext.GetParameter<Guid>("Id");
            // Both a missing TestTypes list and an unknown Id leave model null, so the view falls
            // back to add mode.
            SetModel(id == Guid.Empty ? null : groinBarTestContext.TestTypes?.FirstOrDefault(t => t.Id == id));
            // Only an existing model can be read-only; add mode is always editable. Setting
            // IsReadOnly also raises IsConfirmed.
            IsReadOnly = model?.IsDefaultGroinBarTestType() ?? false;
            DiagnosticsClient.TrackPageView($"TestTypeAddControl-{(IsReadOnly ? "ReadOnly" : IsAdd ? "Add" : "Edit")}");

            // Create TestType start based on current Edit model
            // Always add a default TestPosition dummy position so placeholder is visible
            TestType = IsAdd ? new TestTypeWithPositionItem { InnerLeftDescription = "Inner Left", InnerRightDescription = "Inner Right", OuterLeftDescription = "Outer Left", OuterRightDescription = "Outer Right" } : new TestTypeWithPositionItem(model);
            // Called before TestPositions is enumerated and its events are hooked.
            TestType.EnsureTestPositions();
            foreach (TestPositionItem position in TestType.TestPositions)
            {
                position.PropertyChanged += TestPosition_NameProperty_Changed;
            }
            // Subscribing before the placeholder is added means TestPositions_CollectionChanged
            // attaches the Name handler to the placeholder too.
            TestType.TestPositions.CollectionChanged += TestPositions_CollectionChanged;
            // The placeholder row is marked by Guid.Empty: CanDeleteTestPosition refuses it and
            // RemoveDummyTestPositions strips it before saving.
            TestType.TestPositions.Add(new TestPositionItem { Id = Guid.Empty, TestTypeId = TestType.Id });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new item with every Guid.Empty position filtered out, or null for null input.
        /// Example: positions A(id1), B(id2), placeholder(empty) become A, B.
        /// </summary>
        private static TestTypeWithPositionItem RemoveDummyTestPositions(TestTypeWithPositionItem testType)
        {
            if (testType == null) return null;

            TestTypeWithPositionItem clone = new TestTypeWithPositionItem(testType);
            if (clone.TestPositions != null)
            {
                clone.TestPositions = new ObservableCollection<TestPositionItem>(clone.TestPositions.Where(p => p.Id != Guid.Empty));
            }
            return clone;
        }

        private bool CanConfirm()
        {
            // Enabled only while editable and not yet confirmed.
            return !IsReadOnly && !IsConfirmed;
        }

        private void Confirm()
        {
            // Editor Validation
            if (!string.IsNullOrEmpty(TestType.Error))
            {
                // TestType is not valid
                string[] messages = TestType.Error.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                // The comma-separated Error text becomes a bulleted list; "X, Y" turns into "- X",
                // newline, "- Y".
                string listString = "- " + string.Join($"{Environment.NewLine}- ", messages);
                PopupViewModel.ShowPopup("InvalidPropertiesError", true, null, new object[] { listString });
                IsConfirmed = false;
                return;
            }

            // get all Groups with more than one TestPosition (i.e. duplicates)
            Dictionary<string, int> duplicates = TestType.TestPositions?.GroupBy(p => p.Name).Where(g => g.Count() > 1).ToDictionary(x => x.Key, y => y.Count());
            if (duplicates != null && duplicates.Any())
            {
                DuplicatePositions = "- " + string.Join($"{Environment.NewLine}- ", duplicates.Keys);
                IsConfirmed = false;
                PopupViewModel.ShowPopup("DuplicateTestPositionsError", true, null, new object[] { DuplicatePositions });
                return;
            }

            // The only place that sets confirmation; it is what enables SaveCommand.
            IsConfirmed = true;
        }

        private bool CanSave()
        {
            return !IsReadOnly && IsConfirmed;
        }

        private async void Save()
        {
            if (TestType != null)
            {
                TeamRegion region = userAthleteContext.SelectedTeamRegion;

                // Create Test Type (Base Test Type... like Groin Squeeze 500ms).
                // TestType to React... since new Test Positions are not returned from Postman Post calls, need to return updated/current Positions from DB with each Test Type
                TestTypeWithPositionItem reactTestType = RemoveDummyTestPositions(TestType);
                reactTestType.EnsureTestPositions();

                // Add new Test Positions first
                foreach (TestPositionItem position in reactTestType.TestPositions)
                {
                    // A position counts as new when the original model has no position with its
                    // Id. In add mode model is null, so every position is posted.
                    if (model?.TestPositions?.Any(p => p.Id == position.Id) != true)
                    {
                        // PostAsync Test Position and if Success Add Local to TestType to Add so Persists since Base Test Position Post will reset Positions
                        if (!await groinBarService.AddTestPositionAsync(region, reactTestType, position))
                        {
                            // Stops at the first failed post; positions already posted stay
                            // posted, and no deletes or test type post follow.
                            Log.Error($"{nameof(Save)}: Failed to Post new Test Position: {position.Name} ({position.Id})");
                            PopupViewModel.ShowPopup("CreateTestPositionError", true, null, new object[] { position.Name });
                            return;
                        }
                    }
                }

                // Delete Removed Test Positions
                if (testPositionsToDelete.Any())
                {
                    // Deletes run only after all new positions posted, and stop at the first
                    // failure.
                    foreach (TestPositionItem position in testPositionsToDelete)
                    {
                        if (!await groinBarService.DeleteTestPositionAsync(region, reactTestType, position))
                        {
                            Log.Error($"{nameof(Save)}: Failed to Delete Removed Test Position: {position.Name} ({position.Id})");
                            PopupViewModel.ShowPopup("DeleteTestPositionError", true, null, new object[] { position.Name });
                            return;
                        }
                    }
                }

                // Then add Test Type which will Persist Positions added/deleted
                if (!await groinBarService.AddTestTypeAsync(region, reactTestType))
                {
                    // The test type is posted last. The failure popup key depends on IsAdd,
                    // choosing between create and modify.
                    Log.Error($"Failed to Post Test Type: {reactTestType.Name} ({reactTestType.Id})");
                    PopupViewModel.ShowPopup(IsAdd ? "CreateTestTypeError" : "ModifyTestTypeError", true, null, new object[] { reactTestType.Name });
                    return;
                }
                else
                {
                    // Refresh Data in Parent...
                    try
                    {
                        // Locally Update Test Types List in the Context (this is hosting region Context too) so when testtype Page navigates events will throw...
                        TestTypeWithPositionItem testTypeToRemove = groinBarTestContext.TestTypes.FirstOrDefault(t => t.Id == TestType.Id);
                        if (testTypeToRemove != null) groinBarTestContext.TestTypes.Remove(testTypeToRemove);

                        groinBarTestContext.TestTypes.Add(reactTestType);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Save Error:");
                    }

                    // Leaving the view can run OnNavigatedFrom and Reset, which nulls TestType;
                    // the next call uses the local reactTestType instead.
                    GoBack();
                    // After locally updating TestTypes list, set changes in the Context (this will throw events for nav tree to be updated, group bar to refresh, etc.)
                    groinBarTestContext.SetFlattenedTestType(reactTestType?.Id ?? Guid.Empty, reactTestType?.TestPositions?.FirstOrDefault()?.Id ?? Guid.Empty);
                }
            }
        }

        private bool CanGoBack()
        {
            // False when there is no journal.
            return Journal?.CanGoBack ?? false;
        }

        private void GoBack()
        {
            Journal?.GoBack();
        }

        private bool CanDeleteTestPosition(TestPositionItem testPosition)
        {
            // Rejects null and the Guid.Empty placeholder, so the placeholder row can never be
            // removed.
            return testPosition != null && testPosition.Id != Guid.Empty;
        }

        private void DeleteTestPosition(TestPositionItem testPosition)
        {
            // Local Delete Only... Remove from the Test Positions that represent a Positional test...
            testPositionsToDelete.Add(testPosition);
            // Removing the item fires CollectionChanged, which detaches its Name handler.
            TestType.TestPositions?.Remove(testPosition);
        }

        private void Reset()
        {
            // Reset State 
            if (TestType?.TestPositions != null)
            {
                // Handlers are detached before TestType is cleared because
                // TestPosition_NameProperty_Changed reads TestType.
                foreach (TestPositionItem position in TestType.TestPositions)
                {
                    position.PropertyChanged -= TestPosition_NameProperty_Changed;
                }
                TestType.TestPositions.CollectionChanged -= TestPositions_CollectionChanged;
            }
            

            // Returns every field to the constructor's starting state; IsReadOnly defaults to true
            // until the next OnNavigatedTo.
            TestType = null;
            SetModel(null);
            IsConfirmed = false;
            IsReadOnly = true;
            Journal = null;
            DuplicatePositions = null;
            testPositionsToDelete.Clear();
        }

        #endregion

        #region Events

        /// <summary>
        /// Keeps the Name handler attached to exactly the items currently in TestPositions,
        /// including placeholders added later.
        /// </summary>
        private void TestPositions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // When Position is Added add listener to "Name" property Changed so we can add dummy 
            if (e.NewItems != null)
            {
                foreach (TestPositionItem position in e.NewItems)
                {
                    position.PropertyChanged += TestPosition_NameProperty_Changed;
                }
            }

            // When Position is removed remove listener to "Name" property Changed
            if (e.OldItems != null)
            {
                foreach (TestPositionItem position in e.OldItems)
                {
                    position.PropertyChanged -= TestPosition_NameProperty_Changed;
                }
            }
        }

        /// <summary>
        /// Provide empty row to user to add positions easier
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestPosition_NameProperty_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // If "Name" property value others allow user to add dummy placeholder
            if (e.PropertyName.Equals(nameof(TestPositionItem.Name)))
            {
                // Find row that had Name added... and...
                TestPositionItem position = sender as TestPositionItem;
                // Only a non-empty name on the placeholder row acts. Example: typing "Left" into
                // the empty row gives it a new Guid and appends a new placeholder. Clearing a
                // name, or renaming a row that already has an Id, changes nothing here.
                if (position != null && !string.IsNullOrEmpty(position.Name))
                {
                    if (position.Id == Guid.Empty)
                    {
                        // Set Test Position to be new... then add new placeholders
                        position.Id = Guid.NewGuid();
                        TestType.TestPositions?.Add(new TestPositionItem { Id = Guid.Empty, TestTypeId = TestType.Id });
                        // Raising TestType re-evaluates DeleteTestPositionCommand, whose
                        // CanExecute now sees a non-empty Id on the promoted row.
                        RaisePropertyChanged(nameof(TestType));
                    }
                }
            }
        }
        #endregion
    }
}
