/*
 * Drives the countdown overlay shown during a training test. It converts the context's
 * CountDownTimeSpan into seconds and mirrors IsTestRunning, TimeProgress and CurrentTrainingState
 * as read-only reactive properties. Pause or start is not handled here: it is published as a
 * TogglePauseOrStartTestEvent through the event aggregator. Skip calls the context directly and is
 * re-evaluated whenever the running flag or the training state changes.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
    internal class TrainingCountDownOverlayControlViewModel : BindableBase {
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly IEventAggregator eventAggregator;

        public TrainingCountDownOverlayControlViewModel() {
            // PauseOrStartCommand has no CanExecute delegate, so it stays enabled in every state.
            this.SkipCommand = new DelegateCommand(this.Skip, this.CanSkip);
            this.PauseOrStartCommand = new DelegateCommand(this.PauseOrStart);
        }

        public TrainingCountDownOverlayControlViewModel(GroinBarTrainingContext groinBarTrainingContext, IEventAggregator eventAggregator) : this() {
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.eventAggregator = eventAggregator;

            // Each new CountDownTimeSpan passes through the Ceil extension and is then converted
            // to TotalSeconds before the view sees it.
            this.CountDownTimer =
                this.groinBarTrainingContext.
                    ObserveProperty(t => t.CountDownTimeSpan).
                    Select(c => c.Ceil().TotalSeconds).
                    ToReactiveProperty();

            this.IsTestRunning = this.groinBarTrainingContext.ObserveProperty(t => t.IsTestRunning).ToReadOnlyReactiveProperty();
            this.TimeProgress = this.groinBarTrainingContext.ObserveProperty(t => t.TimeProgress).ToReadOnlyReactiveProperty();
            this.TrainingState = this.groinBarTrainingContext.ObserveProperty(t => t.CurrentTrainingState).ToReadOnlyReactiveProperty();

            ((DelegateCommand)this.SkipCommand).
                ObservesProperty(() => this.IsTestRunning.Value).
                ObservesProperty(() => this.TrainingState.Value);                
        }

        public ReactiveProperty<double> CountDownTimer { get; }

        public ReadOnlyReactiveProperty<bool> IsTestRunning { get; }

        public ReadOnlyReactiveProperty<double> TimeProgress { get; }

        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        public ICommand PauseOrStartCommand { get; }

        public ICommand SkipCommand { get; }

        /// <summary>
        /// Publishes with no payload; whichever subscriber handles TogglePauseOrStartTestEvent
        /// decides whether to pause or start.
        /// </summary>
        private void PauseOrStart()
            => this.eventAggregator.GetEvent<TogglePauseOrStartTestEvent>().
                   Publish();

        /// <summary>
        /// Skipping is offered only while a test is running and the state is neither RestSet nor
        /// Ramp.
        /// </summary>
        private bool CanSkip() =>
            this.IsTestRunning.Value &&
            this.TrainingState.Value != Core.Models.Enums.TrainingState.RestSet &&
            this.TrainingState.Value != Core.Models.Enums.TrainingState.Ramp;

        /// <summary>
        /// Only GetReady, Training and RestRep advance to the next exercise, with false passed to
        /// ProceedToNextExercise. For any other state the call does nothing.
        /// </summary>
        private void Skip() {
            switch(this.TrainingState.Value) {
            case Core.Models.Enums.TrainingState.GetReady:
            case Core.Models.Enums.TrainingState.Training:
            case Core.Models.Enums.TrainingState.RestRep:
                this.groinBarTrainingContext.ProceedToNextExercise(false);
                break;
            }
        }
    }
}
