/*
 * Exposes the state of a NordBord training session and the selected athlete to the view as
 * reactive properties. Most properties mirror one property of the training context through
 * ObserveProperty. A few derive display values from it, such as the next exercise, the state text
 * and whether the timer shows. When the current exercise changes, RepsMax and CurrentRep are
 * rebuilt from that exercise and announced with explicit change notifications, because they are
 * replaced rather than updated.
 */
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using System.ComponentModel;
using System.Reactive;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.NordBord.Properties;
using TrainingStateEnum = Prirarel.RalriVex.Core.Models.Enums.TrainingState;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    class TrainingContextControlViewModel : BindableBase
    {
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private readonly AthleteContext athleteContext;

        public TrainingContextControlViewModel(NordBordTrainingContext nordBordTrainingContext, AthleteContext athleteContext)
        {
            this.nordBordTrainingContext = nordBordTrainingContext;
            this.athleteContext = athleteContext;

            // With no athlete context the null-conditional leaves SelectedAthlete null instead of
            // observing anything.
            SelectedAthlete = this.athleteContext
                ?.ObserveProperty(v => v.SelectedAthlete)
                .ToReadOnlyReactiveProperty();

            SelectedExercise = nordBordTrainingContext
                ?.ObserveProperty(t => t.CurrentExerciseItem)
                .ToReadOnlyReactiveProperty();

            // Subscribes so that RepsMax and CurrentRep are rebuilt whenever the current exercise
            // item is replaced; the finalizer removes this handler.
            SelectedExercise.PropertyChanged += SelectedExercise_PropertyChanged;

            NextExercise = nordBordTrainingContext
                ?.ObserveProperty(t => t.CurrentExerciseItemIndex)
                .Select((i) =>
                {
                    // Looks one position past the current index; ElementAtOrDefault yields null
                    // when the current item is the last, e.g. index 2 of three items gives null,
                    // so the view gets no next exercise.
                    return this.nordBordTrainingContext.ExerciseItems.ElementAtOrDefault(i + 1);
                })
                .ToReadOnlyReactiveProperty();

            Timer = nordBordTrainingContext
                .ObserveProperty(t => t.CountDownTimeSpan)
                .ToReadOnlyReactiveProperty();

            TimeProgress = nordBordTrainingContext
                .ObserveProperty(t => t.TimeProgress)
                .ToReadOnlyReactiveProperty();

            TrainingState = nordBordTrainingContext
                .ObserveProperty(t => t.CurrentTrainingState)
                .ToReadOnlyReactiveProperty();

            // SelectedExercise.Value is read only when the state changes, so the ramp text
            // reflects the exercise current at that moment and is not recomputed on a later
            // exercise change alone.
            TrainingStateString = TrainingState
                .Select(s =>
                {
                    // Exception is done here, because the set drain is a syncronous 
                    // function running in a task. We want to display the dynamic text in the frontend 
                    // so we need to raise the property changed event from this classand static strings are 
                    // not build with the INotifyPropertyChanged pattern. Other functions might be build asynchronous and
                    // implement the public TrainingPhase property, which raises the CurrentTrainingState 
                    if (s == TrainingStateEnum.Ramp && SelectedExercise.Value.ContractionType != ContractionType.Static)
                    {
                        return "Achieve the Target Force...";
                    }

                    // Every state other than a non-static ramp shows the enum's description text.
                    return s.GetEnumDescription();
                })
                .ToReadOnlyReactivePropertySlim();

            LiveMaxForceSet = nordBordTrainingContext
                .ObserveProperty(t => t.LiveMax)
                .Select((m) =>
                {
                    // A new ForceSetFullControlViewModel is built on each LiveMax change, labelled
                    // with the Max resource string.
                    return new ForceSetFullControlViewModel(m, Resources.Max);
                })
                .ToReadOnlyReactiveProperty();

            IsTimerVisible = TrainingState
                .Select(s =>
                {
                    // During RestRep and Ramp the timer shows only for concentric or static
                    // exercises, or when no exercise is selected; any other contraction type hides
                    // it there, and every other state shows it.
                    if (s == TrainingStateEnum.RestRep || s == TrainingStateEnum.Ramp)
                    {
                        if (SelectedExercise.Value == null)
                        {
                            return true;
                        }

                        switch (SelectedExercise.Value.ContractionType)
                        {
                            case ContractionType.Concentric:
                            case ContractionType.Static:
                                return true;
                        }

                        return false;
                    }

                    return true;
                })
                .ToReadOnlyReactivePropertySlim();
        }

        ~TrainingContextControlViewModel()
        {
            // Detaches the handler attached in the constructor.
            SelectedExercise.PropertyChanged -= SelectedExercise_PropertyChanged;
        }

        /// <summary>
        /// Replaced, not updated, by SelectedExercise_PropertyChanged; the private setter raises no
        /// notification, so that handler raises the change itself.
        /// </summary>
        public ReactiveProperty<int> CurrentRep { get; private set; }
        public ReadOnlyReactiveProperty<ExerciseItem> NextExercise { get; }
        public ReadOnlyReactiveProperty<double> TimeProgress { get; }
        public ReactiveProperty<int> RepsMax { get; private set; }
        public ReadOnlyReactiveProperty<AthleteListItem> SelectedAthlete { get; }
        public ReadOnlyReactiveProperty<ExerciseItem> SelectedExercise { get; }
        public ReadOnlyReactiveProperty<TimeSpan> Timer { get; }
        public ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }
        public ReadOnlyReactivePropertySlim<string> TrainingStateString { get; }
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> LiveMaxForceSet { get; private set; }
        public ReadOnlyReactivePropertySlim<bool> IsTimerVisible { get; }

        private void SelectedExercise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedExercise.Value != null)
            {
                // RepsMax must be assigned before CurrentRep, because CurrentRep's selector reads
                // RepsMax.Value on every RepIndex change.
                RepsMax = SelectedExercise
                    .Value
                    .ObserveProperty(ex => ex.Reps)
                    .ToReactiveProperty();

                // Shows RepIndex as a 1-based count capped at the rep total: with 5 reps, index 0
                // shows 1, index 4 shows 5, and index 5 (finished) stays at 5.
                CurrentRep = SelectedExercise
                    .Value
                    .ObserveProperty(ex => ex.RepIndex)
                    .Select(i =>
                    {
                        // max reps+1 = finished
                        return i >= RepsMax.Value ? RepsMax.Value : i + 1;
                    })
                    .ToReactiveProperty();
            }

            // Raised on every change, including when the new exercise is null and the old
            // properties are kept, so bindings re-read whatever RepsMax and CurrentRep now hold.
            RaisePropertyChanged("RepsMax");
            RaisePropertyChanged("CurrentRep");
        }
    }
}
