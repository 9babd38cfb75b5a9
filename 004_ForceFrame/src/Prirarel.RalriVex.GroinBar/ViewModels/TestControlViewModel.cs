/*
 * Keeps a test screen's Prism regions in step with the training context, reacting to its current
 * training state and to whether a training program is selected. Changes in those two values fire
 * PropertyChanged handlers that pick the views for the context region, the charts overlay region
 * and the right side bar, and set the overlay and EQ meter flags. The overlay flag can also be set
 * by an aggregated event, by the close command or by the state handler, and each time it turns
 * false the overlay region is emptied. Load runs its navigation once, putting the test context
 * view into the context region.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.GroinBar.Views;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TestControlViewModel : BindableBase
    {
        #region Fields

        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        private bool isLoaded;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the flags and commands. The service constructor chains here, so they exist before
        /// its subscriptions attach handlers that use them.
        /// </summary>
        public TestControlViewModel()
        {
            // DistinctUntilChanged means setting a flag to its current value raises no change, so
            // IsChartsOverlayVisible_PropertyChanged runs only on real transitions.
            AreButtonsExpanded = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            IsChartsOverlayVisible = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            IsChartsOverlayVisible.PropertyChanged += IsChartsOverlayVisible_PropertyChanged;
            IsEqMeterVisible = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            isLoaded = false;

            // CanLoad is the can-execute predicate, and Load checks it again itself, so a second
            // execution does nothing.
            LoadedCommand = new DelegateCommand(Load, CanLoad);
            CloseChartsOverlayCommand = new DelegateCommand(CloseChartsOverlay);
        }

        public TestControlViewModel(
            IRegionManager regionManager,
            GroinBarTrainingContext groinBarTrainingContext,
            IEventAggregator eventAggregator)
            : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.groinBarTrainingContext = groinBarTrainingContext;

            // Mirrors the context's CurrentTrainingState, starting from its present value. Both
            // state handlers below read this property's Value rather than the event arguments.
            TrainingState = this.groinBarTrainingContext
                .ObserveProperty(c => c.CurrentTrainingState, isPushCurrentValueAtFirst: true)
                .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            TrainingState.PropertyChanged += TrainingState_PropertyChanged;
            // ChangeRideSideBarsContent depends on both TrainingState and
            // IsTrainingProgramSelected, so it is attached to both and reruns when either one
            // changes.
            TrainingState.PropertyChanged += ChangeRideSideBarsContent;
            // Maps the selected program to a flag: null gives false, any program gives true. The
            // initial value is false.
            IsTrainingProgramSelected = this.groinBarTrainingContext
                .ObserveProperty(contex => contex.SelectedTrainingProgram, isPushCurrentValueAtFirst: true)
                .Select(e => e != null)
                .ToReadOnlyReactiveProperty(false);
            IsTrainingProgramSelected.PropertyChanged += ChangeRideSideBarsContent;
            IsTrainingProgramSelected.PropertyChanged += ChangeContextAndEqMeter;

            // Lets other parts of the application show or hide the overlay by publishing a bool.
            this.eventAggregator.GetEvent<ChartsOverlayIsVisibleEvent>()
                .Subscribe(ChartsOverlayIsVisibleEvent_Handler);
        }

        /// <summary>
        /// Detaches every handler attached above. TrainingState and IsTrainingProgramSelected are
        /// only set by the service constructor, hence the null checks.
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

            eventAggregator?.GetEvent<ChartsOverlayIsVisibleEvent>()
                .Unsubscribe(ChartsOverlayIsVisibleEvent_Handler);
        }

        #endregion

        #region Properties

        public ReactiveProperty<bool> AreButtonsExpanded { get; }

        public ReactiveProperty<bool> IsChartsOverlayVisible { get; }

        public ReactiveProperty<bool> IsEqMeterVisible { get; }

        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        private ReadOnlyReactiveProperty<bool> IsTrainingProgramSelected { get; }

        #endregion

        #region Commands

        public ICommand LoadedCommand { get; private set; }

        public ICommand CloseChartsOverlayCommand { get; private set; }

        #endregion

        #region Command functions

        private bool CanLoad() => !isLoaded;

        private void Load()
        {
            if (CanLoad())
            {
                regionManager.RequestNavigate("ContextRegion", "TestContextControl");
                isLoaded = true;
            }
        }

        /// <summary>
        /// Hiding the overlay first makes IsChartsOverlayVisible_PropertyChanged clear the overlay
        /// region. The exercise is then cancelled with false.
        /// </summary>
        private void CloseChartsOverlay()
        {
            IsChartsOverlayVisible.Value = false;
            groinBarTrainingContext.CancelExercise(false);
        }

        #endregion

        #region EventAggregator subscribers

        /// <summary>
        /// ProgramStart and ProgramStartNext show the start overlay. GetReady, Training, RestRep
        /// and RestSet share the countdown overlay, and Finished shows the finished overlay. Paused
        /// leaves both the view and the flag as they are.
        /// </summary>
        private void TrainingState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (TrainingState.Value)
            {
                case Core.Models.Enums.TrainingState.ProgramStart:
                case Core.Models.Enums.TrainingState.ProgramStartNext:
                    regionManager.RequestNavigate("ChartsOverlayRegion", "TrainingProgramStartOverlayControl");
                    IsChartsOverlayVisible.Value = true;
                    break;
                case Core.Models.Enums.TrainingState.GetReady:
                case Core.Models.Enums.TrainingState.Training:
                case Core.Models.Enums.TrainingState.RestRep:
                case Core.Models.Enums.TrainingState.RestSet:
                    regionManager.RequestNavigate("ChartsOverlayRegion", "TrainingCountDownOverlayControl");
                    // Going from Training to RestRep asks for the same countdown view again, and
                    // this assignment raises nothing because the flag is already true.
                    IsChartsOverlayVisible.Value = true;
                    break;
                case Core.Models.Enums.TrainingState.Finished:
                    regionManager.RequestNavigate("ChartsOverlayRegion", "TrainingFinishedOverlayControl");
                    IsChartsOverlayVisible.Value = true;
                    break;
                case Core.Models.Enums.TrainingState.Paused:
                    break;
                default:
                    // Any state not listed hides the overlay, and the flag's change handler then
                    // empties the region.
                    IsChartsOverlayVisible.Value = false;
                    break;
            }
        }

        /// <summary>
        /// Copies the published value. An equal value is ignored because of DistinctUntilChanged.
        /// </summary>
        private void ChartsOverlayIsVisibleEvent_Handler(bool isChartsOverlayVisible)
        {
            IsChartsOverlayVisible.Value = isChartsOverlayVisible;
        }

        #endregion

        #region PropetyChanged functions

        private void IsChartsOverlayVisible_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsChartsOverlayVisible.Value)
            {
                // Runs on every change to false, whether from the close command, the aggregated
                // event or the state handler, so a hidden overlay never keeps a view in its
                // region.
                regionManager.Regions["ChartsOverlayRegion"].RemoveAll();
            }
        }

        /// <summary>
        /// Runs whenever the selection flag flips. With a program selected it shows the training
        /// context and the EQ meter, and without one the test context with the meter hidden.
        /// </summary>
        private void ChangeContextAndEqMeter(object sender, PropertyChangedEventArgs e)
        {
            if (IsTrainingProgramSelected.Value)
            {
                // Only the first active view is checked, and navigation is skipped when it already
                // has the wanted type, so a repeated change does not navigate again.
                if (!(regionManager.Regions["ContextRegion"].ActiveViews.FirstOrDefault() is TrainingContextControl))
                {
                    regionManager.RequestNavigate("ContextRegion", "TrainingContextControl");
                }
                IsEqMeterVisible.Value = true;
            }
            else
            {
                if (!(regionManager.Regions["ContextRegion"].ActiveViews.FirstOrDefault() is TestContextControl))
                {
                    regionManager.RequestNavigate("ContextRegion", "TestContextControl");
                }
                IsEqMeterVisible.Value = false;
            }
        }

        private void ChangeRideSideBarsContent(object sender, PropertyChangedEventArgs e)
        {
            // With no program selected, the side bar shows test results whatever the training
            // state is.
            if (IsTrainingProgramSelected.Value)
            {
                switch (TrainingState.Value)
                {
                    case Core.Models.Enums.TrainingState.ProgramStart:
                    case Core.Models.Enums.TrainingState.ProgramStartNext:
                        // At the first item, index 0, nothing is navigated and the side bar keeps
                        // its current view.
                        if (groinBarTrainingContext.CurrentExerciseItemIndex > 0)
                        {
                            // Inside the guard the index is always above zero, so this gives the
                            // previous item. For example, with CurrentExerciseItemIndex 3 the
                            // result control receives "index" 2.
                            int index = (groinBarTrainingContext.CurrentExerciseItemIndex > 0) ? (groinBarTrainingContext.CurrentExerciseItemIndex - 1) : 0;
                            NavigationParameters navigationParam = new NavigationParameters { { "index", index } };
                            regionManager.RequestNavigate("RightSideBarRegion", "TrainingProgressResultControl", navigationParam);
                        }
                        break;
                    // The summary is requested on every Finished notification, with no check of
                    // the active view.
                    case Core.Models.Enums.TrainingState.Finished:
                        regionManager.RequestNavigate("RightSideBarRegion", "TrainingProgressResultSummaryControl");
                        break;
                    default:
                        // Covers GetReady, Training, the rest states and Paused, which all show
                        // the progress control once, without navigating again if it is already
                        // active.
                        if (!(regionManager.Regions["RightSideBarRegion"].ActiveViews.FirstOrDefault() is TrainingProgressControl))
                        {
                            regionManager.RequestNavigate("RightSideBarRegion", "TrainingProgressControl");
                        }
                        break;
                }
            }
            else
            {
                // Same first-view check as above, so the test results control is only navigated to
                // when something else is showing.
                if (!(regionManager.Regions["RightSideBarRegion"].ActiveViews.FirstOrDefault() is TestResultsControl))
                {
                    regionManager.RequestNavigate("RightSideBarRegion", "TestResultsControl");
                }
            }
        }

        #endregion
    }
}
