/*
 * Backs a searchable list of test types and keeps the list's selection in step with the shared
 * test context. Test types flow from the context's TestTypes into AvailableTestTypes, then into
 * FilteredTestTypes, which is combined with SearchText. Selection flows from SelectedTestType to
 * the context's TestType, and back again through the context's PropertyChanged. A refresh event
 * toggles the loading flag; when the refresh ends, it re-picks the previous selection by Id and
 * re-runs the filter. Commands navigate the left sidebar region to the add/edit view, or ask the
 * context to add or delete test types.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class TestTypeControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// AddCustomTestType ignores any item whose name equals this, compared case-insensitively.
        /// </summary>
        private const string Custom = "Custom";
        private readonly AthleteContext athleteContext;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly NordBordTestContext nordBordTestContext;

        /// <summary>
        /// The injecting constructor chains here, so all reactive properties and commands exist
        /// before it wires subscriptions to them. Show, Edit and Delete take the item as their
        /// command parameter and check it in their CanExecute methods.
        /// </summary>
        public TestTypeControlViewModel()
        {
            this.IsLoadingTestTypes = new ReactivePropertySlim<bool>(false);
            this.SearchText = new ReactivePropertySlim<string>();
            this.SelectedTestType = new ReactivePropertySlim<TestTypeItem>();

            this.AddNewTestTypeCommand = new DelegateCommand(this.AddNewTestType);
            this.ShowTestTypeCommand = new DelegateCommand<TestTypeItem>(this.ShowTestType, this.CanShowTestType);
            this.EditTestTypeCommand = new DelegateCommand<TestTypeItem>(this.EditTestType, this.CanEditTestType);
            this.DeleteTestTypeCommand = new DelegateCommand<TestTypeItem>(this.DeleteTestType, this.CanDeleteTestType);
            this.AddCustomTestTypeCommand = new DelegateCommand<TestTypeItem>(this.AddCustomTestType);
        }

        public TestTypeControlViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, NordBordTestContext nordBordTestContext, AthleteContext athleteContext)
            : this()
        {
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.nordBordTestContext = nordBordTestContext;
            this.athleteContext = athleteContext;

            // Passing true emits the current collection at once. The property then updates
            // whenever the context raises a change for TestTypes.
            this.AvailableTestTypes = this.nordBordTestContext?
                .ObserveProperty(tc => tc.TestTypes, true)
                .ToReadOnlyReactivePropertySlim();

            // The context's current type is seeded before the handler is attached, so this first
            // assignment neither writes back to the context nor publishes events.
            this.SelectedTestType.Value = this.nordBordTestContext.TestType;
            this.SelectedTestType.PropertyChanged += this.SelectedTestTypeChanged_Handler;

            // Recomputes whenever the collection or the search text changes. With text "nor", for
            // example, only items whose lower-cased name contains "nor" are kept, in a new
            // collection. With blank text, the original collection instance is passed through.
            this.FilteredTestTypes = this.AvailableTestTypes
                .CombineLatest(this.SearchText, (tt, s) =>
                {
                    // Text that is empty or only whitespace counts as no search, so the full list
                    // is shown.
                    if (!string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s) && tt != null)
                    {
                        return new System.Collections.ObjectModel.ObservableCollection<TestTypeItem>(tt.Where(t => t.Name.ToLower().Contains(s.ToLower())));
                    }
                    return tt;
                })
                .ToReadOnlyReactivePropertySlim();

            // Each new filter result may be a different collection instance, so the selection is
            // restored by Id after it changes.
            this.FilteredTestTypes.PropertyChanged += this.FilteredTestTypes_PropertyChanged;

            this.IsTestTypeSelectionEnabled = this.nordBordTestContext
                .ObserveProperty(t => t.IsSelectionEnabled, true)
                .ToReadOnlyReactivePropertySlim();

            this.IsTeamSelected = this.athleteContext
                .ObserveProperty(c => c.SelectedTeam, true)
                .Select(t => t != null)
                .ToReadOnlyReactivePropertySlim();

            this.nordBordTestContext.PropertyChanged += this.NordBordTestContext_PropertyChanged;
            this.eventAggregator.GetEvent<Core.Events.TestTypeRefreshEvent>().Subscribe(this.TestTypeRefreshEvent_Handler);
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor. The null checks cover an instance
        /// built with the parameterless constructor.
        /// </summary>
        ~TestTypeControlViewModel()
        {
            if (this.SelectedTestType != null)
            {
                this.SelectedTestType.PropertyChanged -= this.SelectedTestTypeChanged_Handler;
            }
            if (this.FilteredTestTypes != null)
            {
                this.FilteredTestTypes.PropertyChanged -= this.FilteredTestTypes_PropertyChanged;
            }
            if (this.nordBordTestContext != null)
            {
                this.nordBordTestContext.PropertyChanged -= this.NordBordTestContext_PropertyChanged;
            }
            this.eventAggregator?.GetEvent<Core.Events.TestTypeRefreshEvent>().Unsubscribe(this.TestTypeRefreshEvent_Handler);
        }

        public ReadOnlyReactivePropertySlim<System.Collections.ObjectModel.ObservableCollection<TestTypeItem>> AvailableTestTypes { get; }
        public ReadOnlyReactivePropertySlim<System.Collections.ObjectModel.ObservableCollection<TestTypeItem>> FilteredTestTypes { get; }
        public ReactivePropertySlim<TestTypeItem> SelectedTestType { get; }
        public ReactivePropertySlim<string> SearchText { get; }
        public ReadOnlyReactivePropertySlim<bool> IsTestTypeSelectionEnabled { get; }
        public ReactivePropertySlim<bool> IsLoadingTestTypes { get; }
        public ReadOnlyReactivePropertySlim<bool> IsTeamSelected { get; }

        public ICommand AddNewTestTypeCommand { get; private set; }
        public ICommand ShowTestTypeCommand { get; }
        public ICommand EditTestTypeCommand { get; private set; }
        public ICommand DeleteTestTypeCommand { get; private set; }
        public ICommand AddCustomTestTypeCommand { get; private set; }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            Core.Services.DiagnosticsClient.TrackPageView("TestTypeControl");
            // A null collection counts as empty, so loading runs when the context has no test
            // types yet.
            if (!(this.nordBordTestContext.TestTypes?.Any() ?? false))
            {
                await this.nordBordTestContext.LoadTestTypesAsync(true);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Empty.
        }

        /// <summary>
        /// Matches by Id rather than by reference, because the filtered collection holds its own
        /// selection state. If the filter hides the current type, SelectedTestType is left
        /// unchanged.
        /// </summary>
        private void FilteredTestTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.nordBordTestContext.TestType != null)
            {
                var selectedTestType = this.FilteredTestTypes.Value?.FirstOrDefault(t => t.Id == this.nordBordTestContext.TestType.Id);
                if (selectedTestType != null)
                {
                    this.SelectedTestType.Value = selectedTestType;
                }
            }
        }

        /// <summary>
        /// Handles three cases. A non-null selection is written to the context. A null selection is
        /// ignored while the context's current type still exists in its collection (matched by Id),
        /// as when a refresh briefly clears the list. Otherwise the context's type is cleared with
        /// a warning. The first and third cases then publish the selection and prompt test buttons
        /// to re-check CanExecute.
        /// </summary>
        private void SelectedTestTypeChanged_Handler(object o, PropertyChangedEventArgs e)
        {
            if (this.SelectedTestType.Value != null)
            {
                this.nordBordTestContext.TestType = this.SelectedTestType.Value;
            }
            else if (this.nordBordTestContext.TestTypes != null && this.nordBordTestContext.TestTypes.Any(a => a.Id == (this.nordBordTestContext.TestType?.Id ?? Guid.Empty)))
            {
                return;
            }
            else
            {
                Log.Warning("Deselecting TestType");
                this.nordBordTestContext.TestType = this.SelectedTestType.Value;
            }

            this.eventAggregator.GetEvent<Core.Events.TestTypeSelectedEvent>().Publish(this.nordBordTestContext.TestType?.ToString());
            this.eventAggregator.GetEvent<Core.Events.TestButtonsCanExecuteChangedEvent>().Publish();
        }

        private void AddNewTestType()
        {
            this.regionManager.RequestNavigate("LeftSideBarRegion", "TestTypeAddControl");
        }

        /// <summary>
        /// Show applies only to default test types and Edit only to non-default ones; both open the
        /// same view with the item's Id.
        /// </summary>
        private bool CanShowTestType(TestTypeItem testTypeItem)
        {
            return testTypeItem != null && testTypeItem.Id != Guid.Empty && testTypeItem.IsDefaultNordBordTestType();
        }

        private void ShowTestType(TestTypeItem testTypeItem)
        {
            this.EditTestType(testTypeItem);
        }

        private bool CanEditTestType(TestTypeItem testTypeItem)
        {
            return testTypeItem != null && testTypeItem.Id != Guid.Empty && !testTypeItem.IsDefaultNordBordTestType();
        }

        private void EditTestType(TestTypeItem testTypeItem)
        {
            // The item is not null-checked here; the CanExecute methods exclude null items and
            // items with an empty Id.
            var navigationParameters = new NavigationParameters
            {
                { "Id", testTypeItem.Id }
            };

            this.regionManager.RequestNavigate("LeftSideBarRegion", "TestTypeAddControl", navigationParameters);
        }

        private void NordBordTestContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pushes context-side changes into the list selection, so the two stay in step
            // whichever side changes first.
            if (e.PropertyName == nameof(Core.Contexts.NordBordTestContext.TestType))
            {
                this.SelectedTestType.Value = this.nordBordTestContext.TestType;
            }
        }

        /// <summary>
        /// A false argument marks a refresh in progress and shows the loading flag. A true argument
        /// ends it and restores the selection in the new collection.
        /// </summary>
        private void TestTypeRefreshEvent_Handler(bool isRefreshFinished)
        {
            this.IsLoadingTestTypes.Value = !isRefreshFinished;
            if (isRefreshFinished)
            {
                var previousSelectedTestType = this.SelectedTestType.Value;
                // Clearing first makes the handler see null. It keeps the context's type if that
                // type still exists, or otherwise clears it.
                this.SelectedTestType.Value = null;
                if (previousSelectedTestType != null)
                {
                    this.SelectedTestType.Value = this.AvailableTestTypes.Value?.FirstOrDefault(t => previousSelectedTestType.Id == t.Id);
                }

                // Re-emits the unchanged search text, so the filter runs again over the refreshed
                // collection.
                this.SearchText.ForceNotify();
            }
        }

        private async void AddCustomTestType(TestTypeItem testTypeItem)
        {
            // Skips items with an empty name or the reserved name. Otherwise the item gets a fresh
            // Id and English as its language before the context adds it.
            if (!string.IsNullOrEmpty(testTypeItem.Name))
            {
                if (!testTypeItem.Name.Equals(Custom, StringComparison.OrdinalIgnoreCase))
                {
                    testTypeItem.RenewId();
                    testTypeItem.Language = Language.English;
                    await this.nordBordTestContext.AddTestTypeAsync(testTypeItem, false);
                }
            }
        }

        private bool CanDeleteTestType(TestTypeItem testTypeItem)
        {
            return testTypeItem != null && testTypeItem.Id != Guid.Empty && !testTypeItem.IsDefaultNordBordTestType();
        }

        private async void DeleteTestType(TestTypeItem testTypeItem) => await this.nordBordTestContext.DeleteTestTypeAsync(testTypeItem);
    }
}
