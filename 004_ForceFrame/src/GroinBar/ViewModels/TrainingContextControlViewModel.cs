/*
 * Exposes a training session's live state to the view by projecting properties of the groin-bar
 * training context and the athlete context into reactive properties. Most members are read-only
 * projections fixed at construction. Two handlers rebuild the rep counters and the single-force
 * readout whenever the selected exercise or its one-force flag changes. Because those members are
 * replaced with new instances rather than updated, the handlers raise change notifications
 * explicitly. The constructor attaches both handlers and then calls each once by hand, so these
 * members are populated before the first real change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using System.Reactive.Linq;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class TrainingContextControlViewModel : BindableBase
    {
        private readonly GroinBarTrainingContext groinBarTrainingContext;
        private readonly AthleteContext athleteContext;
        /// <summary>
        /// Written as a side effect of the IsOneForce out argument inside the IsOneForceTest
        /// projection, then read by IsOneForceTest_PropertyChanged. It therefore holds the paddle
        /// from the latest evaluation in which IsOneForce was actually called.
        /// </summary>
        private PaddleSide oneForcePaddle;

        public TrainingContextControlViewModel(GroinBarTrainingContext groinBarTrainingContext, AthleteContext athleteContext)
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.athleteContext = athleteContext;

            SelectedAthlete = this.athleteContext?.ObserveProperty(v => v.SelectedAthlete).ToReadOnlyReactiveProperty();
            SelectedExercise = this.groinBarTrainingContext?.ObserveProperty(t => t.CurrentExerciseItem).ToReadOnlyReactiveProperty();
            SelectedExercise.PropertyChanged += SelectedExercise_PropertyChanged;
            NextExercise = this.groinBarTrainingContext?.ObserveProperty(t => t.NextExerciseItem).ToReadOnlyReactiveProperty();

            Timer = this.groinBarTrainingContext.ObserveProperty(t => t.CountDownTimeSpan).ToReadOnlyReactiveProperty();
            TimeProgress = this.groinBarTrainingContext.ObserveProperty(t => t.TimeProgress).ToReadOnlyReactiveProperty();

            TrainingState = this.groinBarTrainingContext.ObserveProperty(t => t.CurrentTrainingState).ToReadOnlyReactiveProperty();

            // Each new LiveMaxAdduction value produces a fresh ForceSetFullControlViewModel
            // labelled with the Max resource string, so the view receives a new instance per
            // update.
            LiveMaxAdductionForceSet =
                groinBarTrainingContext.ObserveProperty(t => t.LiveMaxAdduction)
                    .Select(m => new ForceSetFullControlViewModel(m, Properties.Resources.Max))
                    .ToReadOnlyReactiveProperty();

            LiveMaxAbductionForceSet =
                groinBarTrainingContext.ObserveProperty(t => t.LiveMaxAbduction)
                    .Select(a => new ForceSetFullControlViewModel(a, Properties.Resources.Max))
                    .ToReadOnlyReactiveProperty();

            // Yields false when there is no exercise, no config, or no test type matching the
            // config's position among FlattenedTestTypes.
            InnerPaddlesAreActive = SelectedExercise
                .Select(e => e?.ExerciseConfig?.FindTestTypeWithPosition(this.groinBarTrainingContext.FlattenedTestTypes)?.InnerPaddlesAreActive ?? false)
                .ToReadOnlyReactiveProperty();

            // This projection must run before IsOneForceTest_PropertyChanged reads oneForcePaddle,
            // because it is what sets that field. RaiseLatestValueOnSubscribe replays the current
            // value to each new subscriber.
            IsOneForceTest = SelectedExercise
                .Select(e => e?.ExerciseConfig?.FindTestTypeWithPosition(this.groinBarTrainingContext.FlattenedTestTypes)?.IsOneForce(out oneForcePaddle) ?? false)
                .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            // Attached before the manual calls below, so the initial exercise state and later
            // changes take the same path.
            IsOneForceTest.PropertyChanged += IsOneForceTest_PropertyChanged;
            SelectedExercise_PropertyChanged(SelectedExercise, null);
            IsOneForceTest_PropertyChanged(IsOneForceTest, null);
        }

        ~TrainingContextControlViewModel()
        {
            SelectedExercise.PropertyChanged -= SelectedExercise_PropertyChanged;
            IsOneForceTest.PropertyChanged -= IsOneForceTest_PropertyChanged;
        }

        public ReactiveProperty<int> CurrentRep { get; private set; }

        public ReadOnlyReactiveProperty<ExerciseItem> NextExercise { get; }

        public ReadOnlyReactiveProperty<double> TimeProgress { get; }

        public ReactiveProperty<int> RepsMax { get; private set; }

        public ReadOnlyReactiveProperty<AthleteListItem> SelectedAthlete { get; }

        public ReadOnlyReactiveProperty<ExerciseItem> SelectedExercise { get; }

        public ReadOnlyReactiveProperty<TimeSpan> Timer { get; }

        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        public ReadOnlyReactiveProperty<bool> IsOneForceTest { get; }

        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> LiveMaxAdductionForceSet { get; }

        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> LiveMaxAbductionForceSet { get; }

        public ReadOnlyReactiveProperty<ForceFullControlViewModel> LiveMaxOneForce { get; private set; }

        public ReadOnlyReactiveProperty<bool> InnerPaddlesAreActive { get; }

        private void SelectedExercise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedExercise.Value != null)
            {
                // Reps is observed live, but CurrentRep below reads RepsMax.Value each time it
                // computes a value rather than combining the two streams.
                RepsMax = SelectedExercise.Value.ObserveProperty(ex => ex.Reps).ToReactiveProperty();
                // Maps the zero-based RepIndex to a one-based count clamped at RepsMax. For
                // example, with Reps 5, RepIndex 2 shows 3, and RepIndex 5 shows 5.
                CurrentRep = SelectedExercise.Value.ObserveProperty(ex => ex.RepIndex)
                    .Select(i => i >= RepsMax.Value ? RepsMax.Value : i + 1)
                    .ToReactiveProperty();
            }
            // The setters are private auto-properties and raise no events, so bindings learn of
            // the replaced instances only through these calls. When no exercise is selected, the
            // previous instances stay in place but are still announced.
            RaisePropertyChanged(nameof(RepsMax));
            RaisePropertyChanged(nameof(CurrentRep));
        }

        private void IsOneForceTest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If there is no exercise or the test is not one-force, LiveMaxOneForce keeps its
            // previous instance and no notification is raised.
            if (SelectedExercise.Value != null && IsOneForceTest.Value)
            {
                switch (oneForcePaddle)
                {
                    // Inner paddles read adduction and outer paddles read abduction. The left-side
                    // cases pass true as the third constructor argument. Any other PaddleSide
                    // leaves LiveMaxOneForce unchanged, though it is still announced.
                    case PaddleSide.InnerRight:
                        LiveMaxOneForce = groinBarTrainingContext.ObserveProperty(t => t.LiveMaxAdduction).Select(m => new ForceFullControlViewModel(m, Properties.Resources.Max)).ToReadOnlyReactiveProperty();
                        break;
                    case PaddleSide.InnerLeft:
                        LiveMaxOneForce = groinBarTrainingContext.ObserveProperty(t => t.LiveMaxAdduction).Select(m => new ForceFullControlViewModel(m, Properties.Resources.Max, true)).ToReadOnlyReactiveProperty();
                        break;
                    case PaddleSide.OuterRight:
                        LiveMaxOneForce = groinBarTrainingContext.ObserveProperty(t => t.LiveMaxAbduction).Select(m => new ForceFullControlViewModel(m, Properties.Resources.Max)).ToReadOnlyReactiveProperty();
                        break;
                    case PaddleSide.OuterLeft:
                        LiveMaxOneForce = groinBarTrainingContext.ObserveProperty(t => t.LiveMaxAbduction).Select(m => new ForceFullControlViewModel(m, Properties.Resources.Max, true)).ToReadOnlyReactiveProperty();
                        break;
                }
                RaisePropertyChanged(nameof(LiveMaxOneForce));
            }
        }
    }
}
