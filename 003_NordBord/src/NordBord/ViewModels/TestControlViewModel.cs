/*
 * Chooses which views fill the context, charts-overlay and right side bar regions, driven by the
 * training context's state and by whether a training program is selected. The constructor mirrors
 * those two context values into read-only reactive properties and attaches handlers to them. A
 * change of training state picks an overlay view and shows the overlay. Hiding the overlay,
 * whatever the cause, empties its region. A change in program selection swaps the context view and
 * the eq meter, and both kinds of change re-pick the right side bar view. LoadedCommand fills the
 * context region with the test view at most once per instance.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.NordBord.Views;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class TestControlViewModel : BindableBase
    {
        #region [MEMBERS]

        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;

        private readonly NordBordTrainingContext nordBordTrainingContext;

        /// <summary>
        /// Set to true only by Load, so later executions of LoadedCommand do not navigate again.
        /// </summary>
        private bool isLoaded;

        #endregion

        #region [CTOR]

        public TestControlViewModel()
        {
            AreButtonsExpanded = new ReactiveProperty<bool>(true);
            IsChartsOverlayVisible = new ReactiveProperty<bool>(false);
            // The handler is attached here, so every later change to the overlay's visibility runs
            // the region cleanup. This covers changes from the training state, the visibility
            // event and CloseChartsOverlayCommand.
            IsChartsOverlayVisible.PropertyChanged += IsChartsOverlayVisible_PropertyChanged;
            IsEqMeterVisible = new ReactiveProperty<bool>(false);

            isLoaded = false;

            LoadedCommand = new DelegateCommand(Load, CanLoad);
            CloseChartsOverlayCommand = new DelegateCommand(CloseChartsOverlay);
        }

        public TestControlViewModel(IRegionManager regionManager,
            NordBordTrainingContext nordBordTrainingContext,
            IEventAggregator eventAggregator)
            : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;

            this.nordBordTrainingContext = nordBordTrainingContext;
            // ObserveProperty emits the context's current value on subscription, so TrainingState
            // starts with the present state. The handlers are attached only after that, so the
            // initial value causes no navigation.
            TrainingState = this.nordBordTrainingContext.ObserveProperty(c => c.CurrentTrainingState).ToReadOnlyReactiveProperty();

            // Handlers run in the order they are attached: the overlay is updated before the side
            // bar content.
            TrainingState.PropertyChanged += TrainingState_PropertyChanged;
            TrainingState.PropertyChanged += ChangeRideSideBarsContent;

            // True whenever SelectedTrainingProgram is non-null. Under the library's default
            // distinct mode, switching from one program straight to another raises no change; only
            // null to non-null transitions and back do.
            IsTrainingProgramSelected = this.nordBordTrainingContext.ObserveProperty(c => c.SelectedTrainingProgram)
                .Select(e => e != null)
                .ToReadOnlyReactiveProperty();

            IsTrainingProgramSelected.PropertyChanged += ChangeRideSideBarsContent;
            IsTrainingProgramSelected.PropertyChanged += ChangeContextAndEqMeter;

            // Lets other code show or hide the overlay directly, bypassing the training state.
            this.eventAggregator.GetEvent<ChartsOverlayIsVisibleEvent>().Subscribe(ChartsOverlayIsVisibleEvent_Handler);
        }

        /// <summary>
        /// The null checks cover instances built with the parameterless constructor, where these
        /// properties and eventAggregator are never set.
        /// </summary>
        ~TestControlViewModel()
        {
            IsChartsOverlayVisible.PropertyChanged -= IsChartsOverlayVisible_PropertyChanged;
            if (TrainingState != null)
            {
                TrainingState.PropertyChanged -= TrainingState_PropertyChanged;
                TrainingState.PropertyChanged -= ChangeRideSideBarsContent;
            }

            if (IsTrainingProgramSelected != null)
            {
                IsTrainingProgramSelected.PropertyChanged -= ChangeRideSideBarsContent;
                IsTrainingProgramSelected.PropertyChanged -= ChangeContextAndEqMeter;
            }

            this.eventAggregator?.GetEvent<ChartsOverlayIsVisibleEvent>().Unsubscribe(ChartsOverlayIsVisibleEvent_Handler);
        }

        #endregion

        #region [PROPS]

        public ReactiveProperty<bool> AreButtonsExpanded { get; }

        public ReactiveProperty<bool> IsChartsOverlayVisible { get; }

        public ReactiveProperty<bool> IsEqMeterVisible { get; }

        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        public System.Windows.Input.ICommand LoadedCommand { get; private set; }

        public System.Windows.Input.ICommand CloseChartsOverlayCommand { get; private set; }

        private ReadOnlyReactiveProperty<bool> IsTrainingProgramSelected { get; }

        #endregion

        #region [PRIVATE METHODS]

        private bool CanLoad()
        {
            return !isLoaded;
        }

        private void Load()
        {
            if (CanLoad())
            {
                // Navigates to the default test context view the first time the view reports it is
                // loaded.
                regionManager.RequestNavigate("ContextRegion", "TestContextControl");
                isLoaded = true;
            }
        }

        private void CloseChartsOverlay()
        {
            IsChartsOverlayVisible.Value = false;
        }

        /// <summary>
        /// Maps each training state to an overlay view and navigates before making the overlay
        /// visible. For example, RestRep loads the countdown overlay and sets visibility to true.
        /// None, or any state not listed, only sets visibility to false, which empties the region
        /// through IsChartsOverlayVisible_PropertyChanged.
        /// </summary>
        private void TrainingState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (TrainingState.Value)
            {
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.ProgramStart:
                    regionManager.RequestNavigate("ChartsOverlayRegion", "TrainingProgramStartOverlayControl");
                    IsChartsOverlayVisible.Value = true;
                    break;
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.GetReady:
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.RestRep:
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.RestSet:
                    regionManager.RequestNavigate("ChartsOverlayRegion", "TrainingCountDownOverlayControl");
                    IsChartsOverlayVisible.Value = true;
                    break;
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.Finished:
                    regionManager.RequestNavigate("ChartsOverlayRegion", "TrainingFinishedOverlayControl");
                    IsChartsOverlayVisible.Value = true;
                    break;
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.None:
                default:
                    IsChartsOverlayVisible.Value = false;
                    break;
            }
        }

        private void ChartsOverlayIsVisibleEvent_Handler(bool isChartsOverlayVisible)
        {
            IsChartsOverlayVisible.Value = isChartsOverlayVisible;
        }

        /// <summary>
        /// Runs only when the value actually changes, so setting false while already hidden does
        /// not clear the region again. Removing all views means the next overlay navigation starts
        /// from an empty region.
        /// </summary>
        private void IsChartsOverlayVisible_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!IsChartsOverlayVisible.Value)
            {
                // Cleanup the ChartsOverlayRegion.
                regionManager.Regions["ChartsOverlayRegion"].RemoveAll();
            }
        }

        /// <summary>
        /// The test `is X == false` reads as `(view is X) == false`. It is also true when the
        /// region has no active view, so an empty region gets filled. When the wanted view is
        /// already active, navigation is skipped; the eq meter flag is set either way.
        /// </summary>
        private void ChangeContextAndEqMeter(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // We have selected the training program, we need to switch Context template to TrainingControlContext
            // and Enable Eq Indicator
            if (IsTrainingProgramSelected.Value)
            {
                // Switch in the topmost left corner view to display relevant information about the test
                if (regionManager.Regions["ContextRegion"].ActiveViews.FirstOrDefault() is TrainingContextControl == false)
                {
                    regionManager.RequestNavigate("ContextRegion", "TrainingContextControl");
                }
                IsEqMeterVisible.Value = true;
            }
            // We had to only test, hence we have to swith Context to TestContextControl
            // and Disable EqIndicator
            else
            {
                // Switch in the topmost left corner view to display relevant information about the test
                if (regionManager.Regions["ContextRegion"].ActiveViews.FirstOrDefault() is TestContextControl == false)
                {
                    regionManager.RequestNavigate("ContextRegion", "TestContextControl");
                }
                IsEqMeterVisible.Value = false;
            }
        }

        /// <summary>
        /// Triggered by both training state and program selection changes, so it reads both current
        /// values rather than relying on the sender.
        /// </summary>
        private void ChangeRideSideBarsContent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsTrainingProgramSelected.Value)
            {
                switch (TrainingState.Value)
                {
                    case Prirarel.RalriVex.Core.Models.Enums.TrainingState.ProgramStart:
                        // Only show a result when a previous exercise item exists, thus we need to subtract (current - 1)
                        if (nordBordTrainingContext.CurrentExerciseItemIndex > 0)
                        {
                            // Worked example: a CurrentExerciseItemIndex of 3 passes an index of
                            // 2, the last finished item. An index of 0 navigates nothing at all.
                            var index = nordBordTrainingContext.CurrentExerciseItemIndex > 0 ? nordBordTrainingContext.CurrentExerciseItemIndex - 1 : 0;

                            var navigationParameters = new NavigationParameters();
                            navigationParameters.Add("index", index);

                            regionManager.RequestNavigate("RightSideBarRegion", "TrainingProgressResultControl", navigationParameters);
                        }
                        break;
                    case Prirarel.RalriVex.Core.Models.Enums.TrainingState.Finished:
                        regionManager.RequestNavigate("RightSideBarRegion", "TrainingProgressResultSummaryControl");
                        break;
                    // Covers every state other than ProgramStart and Finished, including None. It
                    // expects CurrentExerciseItem to be non-null while a program is selected.
                    default:
                        // Manual TrainingProgram
                        if (nordBordTrainingContext.CurrentExerciseItem.ContractionType == ContractionType.IMTP)
                        {
                            if (regionManager.Regions["RightSideBarRegion"].ActiveViews.FirstOrDefault() is TrainingProgressControl == false)
                            {
                                regionManager.RequestNavigate("RightSideBarRegion", "TrainingProgressControl");
                            }
                        }
                        // Regular Test
                        else
                        {
                            if (regionManager.Regions["RightSideBarRegion"].ActiveViews.FirstOrDefault() is TestResultsControl == false)
                            {
                                regionManager.RequestNavigate("RightSideBarRegion", "TestResultsControl");
                            }
                        }
                        break;
                }
            }
            else
            {
                // Only switch to results, if we are not in the test results screen
                if (regionManager.Regions["RightSideBarRegion"].ActiveViews.FirstOrDefault() is TestResultsControl == false)
                {
                    // Without a program, the side bar always ends on the test results view, and
                    // navigation is skipped if that view is already active.
                    regionManager.RequestNavigate("RightSideBarRegion", "TestResultsControl");
                }
            }

        }

        #endregion
    }
}
