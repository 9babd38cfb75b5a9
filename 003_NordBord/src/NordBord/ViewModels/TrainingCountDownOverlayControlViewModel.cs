/*
 * Drives the countdown overlay shown during a test by mirroring the training context's countdown,
 * progress, run flag and state, and offers commands to skip or to pause and start. Pause/start
 * only publishes an event through the event aggregator, while skip calls the training context
 * directly. The skip command's availability follows the run flag and the training state.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Linq;
using System.Reactive.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Events;
using TrainingStateEnum = Prirarel.RalriVex.Core.Models.Enums.TrainingState;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class TrainingCountDownOverlayControlViewModel : BindableBase
    {
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private readonly IEventAggregator eventAggregator;

        public TrainingCountDownOverlayControlViewModel()
        {
            // Builds both commands; the two-argument constructor chains here first and then
            // replaces SkipCommand with a version that observes its inputs.
            SkipCommand = new DelegateCommand(Skip, CanSkip);
            PauseOrStartCommand = new DelegateCommand(PauseOrStart);
        }

        public TrainingCountDownOverlayControlViewModel(NordBordTrainingContext nordBordTrainingContext, IEventAggregator eventAggregator)
        : this()
        {
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.eventAggregator = eventAggregator;

            // Exposed as a number of seconds: the countdown TimeSpan goes through the Ceil
            // extension before TotalSeconds is taken.
            CountDownTimer = this.nordBordTrainingContext
                .ObserveProperty(t => t.CountDownTimeSpan)
                .Select(c => c.Ceil().TotalSeconds)
                .ToReactiveProperty();

            IsTestRunning = nordBordTrainingContext
                .ObserveProperty(t => t.IsTestRunning)
                .ToReadOnlyReactiveProperty();

            TimeProgress = nordBordTrainingContext
                .ObserveProperty(t => t.TimeProgress)
                .ToReadOnlyReactiveProperty();

            TrainingState = nordBordTrainingContext
                .ObserveProperty(t => t.CurrentTrainingState)
                .ToReadOnlyReactiveProperty();

            // ObservesProperty makes the command re-evaluate CanSkip whenever IsTestRunning.Value
            // or TrainingState.Value raises a change, so the skip button enables and disables
            // without manual calls.
            SkipCommand = ((DelegateCommand)SkipCommand)
            .ObservesProperty(() => IsTestRunning.Value)
            .ObservesProperty(() => TrainingState.Value);
        }

        public ReactiveProperty<double> CountDownTimer { get; }
        public ReadOnlyReactiveProperty<bool> IsTestRunning { get; }
        public ReadOnlyReactiveProperty<double> TimeProgress { get; }
        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }
        public System.Windows.Input.ICommand PauseOrStartCommand { get; }
        public System.Windows.Input.ICommand SkipCommand { get; }

        private void PauseOrStart()
        {
            // Publishes the toggle with no payload; the handling subscriber decides whether to
            // pause or start.
            this.eventAggregator
                .GetEvent<TogglePauseOrStartTestEvent>()
                .Publish();
        }

        private bool CanSkip()
        {
            // Skipping needs a running test and is blocked in the Finished and RestRep states.
            return IsTestRunning.Value
                && TrainingState.Value != TrainingStateEnum.Finished
                && TrainingState.Value != TrainingStateEnum.RestRep;
        }

        private void Skip()
        {
            // Only the Training state acts; other states that pass CanSkip, such as Ramp, leave
            // the command doing nothing.
            switch (TrainingState.Value)
            {
                case TrainingStateEnum.Training:
                    nordBordTrainingContext.ProceedToNextExercise(false);
                    break;
            }
        }
    }
}
