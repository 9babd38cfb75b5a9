/*
 * Backs a Prism view for adding a test type or editing one. OnNavigatedTo reads an optional "Id"
 * parameter, looks that item up in the test context and exposes a copy as TestType; default test
 * types open read-only. Save checks name and language, sends TestType to the API service with the
 * selected team region, navigates back through the journal and reloads the context's test types.
 * Leaving the view runs Reset, so every navigation starts from the same state.
 * SupportMultipleLanguages is fixed at false, so the multi-language branch in OnNavigatedTo is
 * skipped, Confirm can never execute and Save uses only the single-language checks.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using INordBordApiService = Prirarel.RalriVex.Core.Services.INordBordApiService;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class TestTypeAddControlViewModel : BindableBase, INavigationAware
    {
        // FIELDS
        private readonly INordBordApiService apiService;
        private readonly NordBordTestContext nordBordTestContext;
        private readonly AthleteContext userAthleteContext;
        private IRegionNavigationJournal journal;
        /// <summary>
        /// The stored item being edited; null means add mode, and IsAdd and IsEdit are derived from
        /// it.
        /// </summary>
        private TestTypeItem model;
        /// <summary>
        /// All stored variants sharing the navigated Id; filled only on the multi-language path.
        /// </summary>
        private List<TestTypeItem> models;
        private TestTypeItem testType;
        private ObservableCollection<TestTypeItem> testTypes;
        /// <summary>
        /// Starts true so nothing is editable until OnNavigatedTo decides the mode.
        /// </summary>
        private bool isReadOnly = true;
        private bool isConfirmed;
        private string duplicateLanguages;
        private string emptyNameTestTypes;

        // CONSTRUCTORS
        public TestTypeAddControlViewModel()
        {
            isReadOnly = true;
            isConfirmed = false;

            // ObservesProperty re-queries CanExecute when IsConfirmed is raised, which the
            // IsReadOnly setter also does, so both commands follow read-only changes too.
            ConfirmCommand = new DelegateCommand(Confirm, CanConfirm).ObservesProperty(() => IsConfirmed);
            SaveCommand = new DelegateCommand(Save, CanSave).ObservesProperty(() => IsConfirmed);
            // Observing Journal enables going back once navigation has supplied a journal.
            GoBackCommand = new DelegateCommand(GoBack, CanGoBack).ObservesProperty(() => Journal);
            // Has no CanExecute, so it is always enabled.
            AddNewLocalizedTestTypeCommand = new DelegateCommand(AddNewLocalizedTestType);
        }

        public TestTypeAddControlViewModel(INordBordApiService apiService, NordBordTestContext nordBordTestContext, AthleteContext userAthleteContext)
            : this()
        {
            this.apiService = apiService;
            this.nordBordTestContext = nordBordTestContext;
            this.userAthleteContext = userAthleteContext;
        }

        // PROPERTIES
        public ObservableCollection<TestTypeItem> TestTypes
        {
            get => testTypes;
            set => SetProperty(ref testTypes, value);
        }

        public TestTypeItem TestType
        {
            get => testType;
            set => SetProperty(ref testType, value);
        }

        public bool IsEdit => model != null;
        public bool IsAdd => model == null;

        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                if(!SetProperty(ref isReadOnly, value)) return;
                // IsConfirmed reads isReadOnly, so bindings and the commands that observe it must
                // be told it may have changed.
                RaisePropertyChanged(nameof(IsConfirmed));
            }
        }

        public bool IsConfirmed
        {
            // Read-only counts as confirmed: with isReadOnly true and isConfirmed false this
            // returns true, which keeps CanConfirm false.
            get => isConfirmed || isReadOnly;
            set => SetProperty(ref isConfirmed, value);
        }

        /// <summary>
        /// Constant false, so every check on it takes the single-language path.
        /// </summary>
        public bool SupportMultipleLanguages => false;

        public string DuplicateLanguages
        {
            get => duplicateLanguages;
            set => SetProperty(ref duplicateLanguages, value);
        }

        public string EmptyNameTestTypes
        {
            get => emptyNameTestTypes;
            set => SetProperty(ref emptyNameTestTypes, value);
        }

        private IRegionNavigationJournal Journal
        {
            get => journal;
            set => SetProperty(ref journal, value);
        }

        // COMMANDS
        public ICommand ConfirmCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand GoBackCommand { get; private set; }
        public ICommand AddNewLocalizedTestTypeCommand { get; private set; }

        // EVENT HANDLERS
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Reset();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Kept so GoBack and CanGoBack can use the navigation history; Reset clears it.
            Journal = navigationContext?.NavigationService?.Journal;

            // Edit
            if(navigationContext.Parameters.TryGetValue("Id", out Guid id))
            {
                if (SupportMultipleLanguages)
                {
                    models = nordBordTestContext.TestTypes.Where(t => t.Id == id).ToList();

                    TestTypes = new ObservableCollection<TestTypeItem>(models.Select(t => new TestTypeItem(t)));

                    // Add new item for adding other language
                    TestTypeItem dummy = TestTypeItem.NewDummy();
                    dummy.Language = CultureInfo.CurrentCulture.ConvertToLanguage();
                    TestTypes.Add(dummy);

                    // Prefers the English variant as the edited model, otherwise the first one, or
                    // null if none matched.
                    SetModel(models.FirstOrDefault(t => t.Language == Language.English) ?? models.FirstOrDefault());
                }
                else
                {
                    // No match yields null, which leaves the view in add mode.
                    SetModel(nordBordTestContext.TestTypes.FirstOrDefault(t => t.Id == id));
                }
            }

            // With no model (add mode) the view is editable; only default test types become
            // read-only.
            IsReadOnly = model?.IsDefaultNordBordTestType() ?? false;

            DiagnosticsClient.TrackPageView("TestTypeAddControl-" + (IsReadOnly ? "ReadOnly" : IsAdd ? "Add" : "Edit"));

            // Save sends this copy, so edits reach the API without touching the item held in the
            // context.
            TestType = (model != null) ? new TestTypeItem(model) : new TestTypeItem(); // Copy of model
        }

        private void SetModel(TestTypeItem model)
        {
            this.model = model;

            RaisePropertyChanged(nameof(IsAdd));
            RaisePropertyChanged(nameof(IsEdit));
        }

        /// <summary>
        /// Because SupportMultipleLanguages is false, this is always false.
        /// </summary>
        private bool CanConfirm() => !IsReadOnly && !IsConfirmed && SupportMultipleLanguages;

        private void Confirm()
        {
            // Check language duplicates
            Dictionary<Language, int> languageCountMap = TestTypes.GroupBy(t => t.Language).Where(g => g.Count() > 1).ToDictionary(x => x.Key, y => y.Count());
            // For example, two English entries give a map of one key, and DuplicateLanguages
            // becomes "English".
            if (languageCountMap.Count > 0)
            {
                DuplicateLanguages = string.Join(", ", languageCountMap.Keys);
                IsConfirmed = false;
            }
            else
            {
                // Items still carrying Guid.Empty are unused placeholders, so an empty name on
                // them is not reported.
                IEnumerable<TestTypeItem> emptyNamedTestTypes = TestTypes.Where(t => t.Id != Guid.Empty && string.IsNullOrEmpty(t.Name));
                if(emptyNamedTestTypes.Any())
                {
                    EmptyNameTestTypes = string.Join(", ", emptyNamedTestTypes.Select(t => t.Language));
                    IsConfirmed = false;
                }
                else
                {
                    DuplicateLanguages = null;
                    EmptyNameTestTypes = null;
                    IsConfirmed = true;
                }
            }
        }

        /// <summary>
        /// Uses the field rather than IsConfirmed, so read-only never counts as confirmed; on the
        /// single-language path this reduces to !IsReadOnly.
        /// </summary>
        private bool CanSave() => !IsReadOnly && (isConfirmed || !SupportMultipleLanguages);

        private async void Save()
        {
            if (testType == null) return;

            if (!SupportMultipleLanguages)
            {
                // A Language equal to its default value is treated as not chosen.
                if (string.IsNullOrEmpty(testType.Name) || testType.Language == default(Language))
                {
                    // The message names the language when one is set, otherwise the name,
                    // otherwise "Error"; an empty name with a chosen language shows that language.
                    EmptyNameTestTypes = testType.Language != default(Language) ? $"{testType.Language}" : !string.IsNullOrEmpty(testType.Name) ? testType.Name : "Error";
                    return;
                }

                EmptyNameTestTypes = null;

                await apiService?.AddNordBordTestTypeAsync(TestType, userAthleteContext.SelectedTeamRegion);
            }

            // Navigating back makes Prism call OnNavigatedFrom, which resets this view model
            // before the reload runs.
            GoBack();

            await nordBordTestContext.LoadTestTypesAsync(true);
        }

        /// <summary>
        /// False while no journal is set, e.g. after Reset.
        /// </summary>
        private bool CanGoBack() => Journal?.CanGoBack ?? false;

        private void GoBack() => Journal?.GoBack();

        private void Reset()
        {
            // Clears every piece of edit state so the next OnNavigatedTo starts with read-only set
            // and nothing confirmed.
            TestType = null;
            SetModel(null);
            IsConfirmed = false;
            IsReadOnly = true;
            Journal = null;
            DuplicateLanguages = null;
            EmptyNameTestTypes = null;
        }

        private void AddNewLocalizedTestType()
        {
            // Set Dummy Id
            TestTypes.LastOrDefault(t => t.Id == Guid.Empty).Id = TestTypes.FirstOrDefault().Id;

            // The languages already in the list, used to pick one that is not yet taken.
            IEnumerable<Language> languagesSet = TestTypes.Select(t => t.Language);
            Language? language = LanguageExtension.AvailableLanguages.FirstOrDefault(l => !languagesSet.Contains(l));

            if (language.HasValue)
            {
                // Add new item for adding other language
                TestTypeItem dummy = TestTypeItem.NewDummy();
                // The new placeholder gets the first available language not already in the list.
                dummy.Language = language.Value;
                TestTypes.Add(dummy);
            }
        }
    }
}
