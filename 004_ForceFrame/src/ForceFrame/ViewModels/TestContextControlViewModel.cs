/*
 * Exposes the state of the current groin bar test to a view as read-only reactive properties.
 * These cover the selected athlete, team, test type and positions, which position controls are
 * shown, maximum and live maximum force wrappers, repetition counts and paddle activity. Most
 * properties are built once in the constructor by observing properties of the two contexts, so
 * they follow every PropertyChanged those contexts raise. The single-force properties (MaxForce,
 * LiveMaxForce, IsLiveMaxForceVisible, RepetitionCount) are rebuilt by IsOneForce_PropertyChanged
 * each time IsOneForce notifies, using the paddle side that the IsOneForce pipeline stores in
 * oneForcePaddle. A MaxAndAverageEvent makes the test context re-announce its maxima, so the max
 * wrappers are rebuilt.
 */
#region references

using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.GroinBar.Properties;

#endregion

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// Derives from BindableBase so RaisePropertyChanged can tell bindings when the single-force
    /// properties are replaced with new instances after construction.
    /// </summary>
    internal class TestContextControlViewModel : BindableBase
    {
        private readonly AthleteContext userAthleteContext;
        /// <summary>
        /// Source of nearly every derived property, and also read after construction by
        /// UpdateMaxAndAverage and IsOneForce_PropertyChanged.
        /// </summary>
        private readonly GroinBarTestContext groinBarTrainingContext;
        /// <summary>
        /// Kept so the finalizer can unsubscribe UpdateMaxAndAverage from the same
        /// MaxAndAverageEvent it was attached to.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Need to cache the One Force result.
        /// </summary>
        private PaddleSide oneForcePaddle;

        public TestContextControlViewModel(
            AthleteContext userAthleteContext, GroinBarTestContext groinBarTrainingContext,
            IEventAggregator eventAggregator)
        {
            this.userAthleteContext = userAthleteContext;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.eventAggregator = eventAggregator;

            // ObserveProperty emits the property's current value on subscription and again on each
            // PropertyChanged for that name, so these properties start with the context's present
            // selection and track later changes.
            SelectedAthlete = userAthleteContext?.ObserveProperty(v => v.SelectedAthlete).ToReadOnlyReactiveProperty();
            SelectedTeam = userAthleteContext?.ObserveProperty(v => v.SelectedTeam).ToReadOnlyReactiveProperty();
            SelectedTestType =
                groinBarTrainingContext?.ObserveProperty(t => t.FlattenedTestType).ToReadOnlyReactiveProperty();
            // Maps the test type to its short position name; a null test type gives null rather
            // than an exception.
            SelectedTestPosition = SelectedTestType.Select(t => t?.TestPositionNameShortened)
                .ToReadOnlyReactiveProperty();
            SelectedFootPosition = groinBarTrainingContext?.ObserveProperty(t => t.FootPosition)
                .ToReadOnlyReactiveProperty();
            SelectedBarPosition = groinBarTrainingContext?.ObserveProperty(t => t.BarPosition)
                .ToReadOnlyReactiveProperty();
            SelectedPaddlePosition = groinBarTrainingContext?.ObserveProperty(t => t.PaddlePosition)
                .ToReadOnlyReactiveProperty();
            SelectedRotationPosition = groinBarTrainingContext?.ObserveProperty(t => t.RotationPosition)
                .ToReadOnlyReactiveProperty();

            // A missing ExerciseConfig counts as visible, so the foot, bar and paddle controls
            // show until a config hides them. The false passed here is only held until the first
            // value arrives, and Default mode drops repeated equal values.
            IsFootVisible = groinBarTrainingContext
                .ObserveProperty(c => c.ExerciseConfig)
                .Select(c => c == null || c.FootPositionVisible)
                .ToReadOnlyReactivePropertySlim(false, mode: ReactivePropertyMode.Default);
            IsBarVisible = groinBarTrainingContext
                .ObserveProperty(c => c.ExerciseConfig)
                .Select(c => c == null || c.BarHeightVisible)
                .ToReadOnlyReactivePropertySlim(false, mode: ReactivePropertyMode.Default);
            IsPaddleVisible = groinBarTrainingContext
                .ObserveProperty(c => c.ExerciseConfig)
                .Select(c => c == null || c.PaddlePositionVisible)
                .ToReadOnlyReactivePropertySlim(false, mode: ReactivePropertyMode.Default);
            // Rotation needs both the config flag and the context's own IsRotationVisible;
            // CombineLatest emits nothing until both sources have produced a value, and then
            // re-evaluates when either changes.
            IsRotationVisible = groinBarTrainingContext
                .ObserveProperty(c => c.ExerciseConfig)
                .Select(c => c == null || c.BarRotationVisible)
                .CombineLatest(groinBarTrainingContext
                        .ObserveProperty(c => c.IsRotationVisible),
                    (a, b) => a && b)
                .ToReadOnlyReactivePropertySlim(false, mode: ReactivePropertyMode.Default);

            // Each emitted MaxAdduction is wrapped in a new ForceSetFullControlViewModel labelled
            // with the Max resource string; the wrapper is recreated whenever the context raises
            // PropertyChanged for MaxAdduction, including the raise forced by UpdateMaxAndAverage.
            MaxAdductionForceSet = groinBarTrainingContext
                ?.ObserveProperty(t => t.MaxAdduction)
                .Select(m => new ForceSetFullControlViewModel(m, Resources.Max))
                .ToReadOnlyReactiveProperty();
            MaxAbductionForceSet = groinBarTrainingContext
                ?.ObserveProperty(t => t.MaxAbduction)
                .Select(a => new ForceSetFullControlViewModel(a, Resources.Max))
                .ToReadOnlyReactiveProperty();

            // Count for left adduction: when the results list is null or empty the context's
            // stored count is shown, otherwise only enabled repetitions are counted. Example: four
            // results with one disabled give 3 whatever RepLeftAdductionCount holds; an empty list
            // with a stored count of 5 gives 5.
            RepetitionLeftAdductionCount = groinBarTrainingContext
                .ObserveProperty(c => c.RepLeftAdductionResults)
                .CombineLatest(groinBarTrainingContext
                        .ObserveProperty(c => c.RepLeftAdductionCount),
                    (reps, c) =>
                    {
                        if (reps == null || !reps.Any())
                        {
                            return c;
                        }

                        return reps.Count(r => r.IsEnabled);
                    })
                .ToReadOnlyReactiveProperty();
            // Same rule as the left adduction count, applied to the right adduction results and
            // stored count.
            RepetitionRightAdductionCount = groinBarTrainingContext
                .ObserveProperty(c => c.RepRightAdductionResults)
                .CombineLatest(groinBarTrainingContext
                        .ObserveProperty(c => c.RepRightAdductionCount),
                    (reps, c) =>
                    {
                        if (reps == null || !reps.Any())
                        {
                            return c;
                        }

                        return reps.Count(r => r.IsEnabled);
                    })
                .ToReadOnlyReactiveProperty();

            // Same rule again for left abduction.
            RepetitionLeftAbductionCount = groinBarTrainingContext
                .ObserveProperty(c => c.RepLeftAbductionResults)
                .CombineLatest(groinBarTrainingContext
                        .ObserveProperty(c => c.RepLeftAbductionCount),
                    (reps, c) =>
                    {
                        if (reps == null || !reps.Any())
                        {
                            return c;
                        }

                        return reps.Count(r => r.IsEnabled);
                    })
                .ToReadOnlyReactiveProperty();
            // Same rule again for right abduction.
            RepetitionRightAbductionCount = groinBarTrainingContext
                .ObserveProperty(c => c.RepRightAbductionResults)
                .CombineLatest(groinBarTrainingContext
                        .ObserveProperty(c => c.RepRightAbductionCount),
                    (reps, c) =>
                    {
                        if (reps == null || !reps.Any())
                        {
                            return c;
                        }

                        return reps.Count(r => r.IsEnabled);
                    })
                .ToReadOnlyReactiveProperty();

            // Every publish of MaxAndAverageEvent makes the context re-announce MaxAdduction and
            // MaxAbduction; the finalizer removes this subscription.
            eventAggregator.GetEvent<MaxAndAverageEvent>().Subscribe(UpdateMaxAndAverage);

            // Live maxima use the same wrapper and Max label as the stored maxima but follow
            // LiveMaxAdduction and LiveMaxAbduction.
            LiveMaxAdductionForceSet = groinBarTrainingContext
                ?.ObserveProperty(t => t.LiveMaxAdduction)
                .Select(m => new ForceSetFullControlViewModel(m, Resources.Max))
                .ToReadOnlyReactiveProperty();
            LiveMaxAbductionForceSet = groinBarTrainingContext
                ?.ObserveProperty(t => t.LiveMaxAbduction)
                .Select(a => new ForceSetFullControlViewModel(a, Resources.Max))
                .ToReadOnlyReactiveProperty();

            // The Select has a side effect: IsOneForce writes the paddle side into oneForcePaddle
            // through its out parameter, and IsOneForce_PropertyChanged reads that field. The
            // value is assigned before PropertyChanged is raised, so the handler sees the side
            // matching the new value. The mode leaves out DistinctUntilChanged, so a switch
            // between two single-force test types still notifies although the value stays true,
            // letting the handler pick up the new side.
            IsOneForce = SelectedTestType.Select(t => t.IsOneForce(out oneForcePaddle))
                .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            IsOneForce.PropertyChanged += IsOneForce_PropertyChanged;
            // The initial value was set before the handler was attached, so it is called once by
            // hand; without this the single-force properties would stay unset until the test type
            // next changes.
            IsOneForce_PropertyChanged(IsOneForce, new PropertyChangedEventArgs(nameof(IsOneForce.Value)));

            // Shared by both live max visibility flags built below.
            var hasTestRun = groinBarTrainingContext.ObserveProperty(c => c.HasTestRun);

            var leftAdductionResults = groinBarTrainingContext
                .ObserveProperty(t => t.RepLeftAdductionResults);
            var rightAdductionResults = groinBarTrainingContext
                .ObserveProperty(t => t.RepRightAdductionResults);

            // Live max adduction is shown only after a test has run and while at least one side
            // has no repetition results. Example: left has 2 results and right none gives !(true
            // && false) = true, combined with HasTestRun; results on both sides give false.
            IsLiveMaxAdductionForceSetVisible = leftAdductionResults
                .CombineLatest(rightAdductionResults, (l, r) => !(l.Count > 0 && r.Count > 0))
                .CombineLatest(hasTestRun, (a, b) => a & b)
                .ToReadOnlyReactiveProperty();

            var abductionLeftResults = groinBarTrainingContext
                .ObserveProperty(t => t.RepLeftAbductionResults);
            var abductionRightResults = groinBarTrainingContext
                .ObserveProperty(t => t.RepRightAbductionResults);

            // Same rule for abduction, using the left and right abduction result lists.
            IsLiveMaxAbductionForceSetVisible = abductionLeftResults
                .CombineLatest(abductionRightResults, (l, r) => !(l.Count > 0 && r.Count > 0))
                .CombineLatest(hasTestRun, (a, b) => a & b)
                .ToReadOnlyReactiveProperty();

            // Inner paddles count as active when no test type is selected, when the type says so,
            // or when it is a dyno test type; the property holds false until the first value
            // arrives.
            InnerPaddlesAreActive = SelectedTestType.Select(t => t == null
                                                                 || t.InnerPaddlesAreActive
                                                                 || t.IsDynoTestType())
                .ToReadOnlyReactivePropertySlim(false);
            // With no test type the outer paddles default to active; otherwise the type's own flag
            // decides.
            OuterPaddlesAreActive =
                SelectedTestType.Select(t => t?.OuterPaddlesAreActive ?? true).ToReadOnlyReactivePropertySlim(false);
            // Both descriptions are null while no test type is selected.
            InnerDescription = SelectedTestType.Select(t => t?.InnerDescription).ToReadOnlyReactivePropertySlim(null);
            OuterDescription = SelectedTestType.Select(t => t?.OuterDescription).ToReadOnlyReactivePropertySlim(null);

            // Follows the context's IsDataFromApi flag, holding false until the first value
            // arrives.
            IsDataFromApi = groinBarTrainingContext
                .ObserveProperty(c => c.IsDataFromApi)
                .ToReadOnlyReactivePropertySlim(false, mode: ReactivePropertyMode.Default);
        }

        /// <summary>
        /// Detaches the event subscription and the IsOneForce handler that the constructor
        /// attached.
        /// </summary>
        ~TestContextControlViewModel()
        {
            eventAggregator.GetEvent<MaxAndAverageEvent>().Unsubscribe(UpdateMaxAndAverage);
            IsOneForce.PropertyChanged -= IsOneForce_PropertyChanged;
        }

        [CanBeNull]
        public ReadOnlyReactiveProperty<AthleteListItem> SelectedAthlete { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<Team> SelectedTeam { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<FlattenedTestTypeWithPositionItem> SelectedTestType { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<string> SelectedTestPosition { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<FootPositionWithImage> SelectedFootPosition { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<BarPosition> SelectedBarPosition { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<PaddlePosition> SelectedPaddlePosition { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<RotationPosition> SelectedRotationPosition { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> IsFootVisible { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> IsBarVisible { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> IsPaddleVisible { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> IsRotationVisible { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> MaxAdductionForceSet { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> MaxAbductionForceSet { get; }

        /// <summary>
        /// Assigned only by IsOneForce_PropertyChanged; null while the test is not single-force or
        /// the paddle side is none of the four handled cases.
        /// </summary>
        [CanBeNull]
        public ReadOnlyReactiveProperty<ForceFullControlViewModel> MaxForce { get; private set; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<int> RepetitionLeftAdductionCount { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<int> RepetitionRightAdductionCount { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<int> RepetitionLeftAbductionCount { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<int> RepetitionRightAbductionCount { get; }

        /// <summary>
        /// Assigned only by IsOneForce_PropertyChanged, using the same count rule as the four
        /// per-side repetition counts for the chosen side.
        /// </summary>
        [CanBeNull]
        public ReadOnlyReactiveProperty<int> RepetitionCount { get; private set; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<bool> IsOneForce { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> LiveMaxAdductionForceSet { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<bool> IsLiveMaxAdductionForceSetVisible { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<ForceSetFullControlViewModel> LiveMaxAbductionForceSet { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<bool> IsLiveMaxAbductionForceSetVisible { get; }

        [CanBeNull]
        public ReadOnlyReactiveProperty<ForceFullControlViewModel> LiveMaxForce { get; private set; }

        /// <summary>
        /// Assigned only by IsOneForce_PropertyChanged, together with LiveMaxForce.
        /// </summary>
        [CanBeNull]
        public ReadOnlyReactiveProperty<bool> IsLiveMaxForceVisible { get; private set; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> InnerPaddlesAreActive { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> OuterPaddlesAreActive { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<string> InnerDescription { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<string> OuterDescription { get; }

        [CanBeNull]
        public ReadOnlyReactivePropertySlim<bool> IsDataFromApi { get; }

        /// <summary>
        /// Re-raises PropertyChanged on the context for both maxima without changing them, so every
        /// pipeline observing those names runs again and MaxAdductionForceSet, MaxAbductionForceSet
        /// and MaxForce rebuild their wrappers from the current values.
        /// </summary>
        private void UpdateMaxAndAverage()
        {
            groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTestContext.MaxAdduction));
            groinBarTrainingContext.NotifyPropertyChanged(nameof(GroinBarTestContext.MaxAbduction));
        }

        /// <summary>
        /// Rebuilds the four single-force properties whenever IsOneForce notifies, and once from
        /// the constructor. Sender and arguments are ignored; only IsOneForce.Value and the cached
        /// oneForcePaddle decide the outcome.
        /// </summary>
        private void IsOneForce_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsOneForce.Value)
            {
                // Not a single-force test: the properties are cleared so bindings to them receive
                // null.
                MaxForce = null;
                LiveMaxForce = null;
                IsLiveMaxForceVisible = null;
                RepetitionCount = null;
            }
            else
            {
                // A fresh HasTestRun observable for the visibility pipeline of whichever side is
                // chosen below.
                var hasTestRun = groinBarTrainingContext.ObserveProperty(c => c.HasTestRun);

                // Inner paddles map to adduction values and outer paddles to abduction values; the
                // third ForceFullControlViewModel argument is false for left sides and true for
                // right sides.
                switch (oneForcePaddle)
                {
                    case PaddleSide.InnerLeft:
                        // Wraps the same MaxAdduction value that MaxAdductionForceSet shows, this
                        // time in the single-force view model.
                        MaxForce = groinBarTrainingContext?
                            .ObserveProperty(t => t.MaxAdduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, false))
                            .ToReadOnlyReactiveProperty();
                        LiveMaxForce = groinBarTrainingContext
                            .ObserveProperty(t => t.LiveMaxAdduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, false))
                            .ToReadOnlyReactiveProperty();
                        var repLeftAdduction = groinBarTrainingContext
                            .ObserveProperty(c => c.RepLeftAdductionResults);
                        // Live max is shown while IsOneForce is true, this side has no repetition
                        // results yet and a test has run. Example: IsOneForce true,
                        // RepLeftAdductionResults empty and HasTestRun true give true; once one
                        // result arrives it becomes false.
                        IsLiveMaxForceVisible = IsOneForce
                            .CombineLatest(repLeftAdduction, (d, r) => d && !(r.Count > 0))
                            .CombineLatest(hasTestRun, (a, b) => a & b)
                            .ToReadOnlyReactiveProperty();
                        // Same count rule as RepetitionLeftAdductionCount: the stored count while
                        // the list is null or empty, else the number of enabled repetitions.
                        RepetitionCount = groinBarTrainingContext
                            .ObserveProperty(c => c.RepLeftAdductionResults)
                            .CombineLatest(groinBarTrainingContext
                                    .ObserveProperty(c => c.RepLeftAdductionCount),
                                (reps, c) =>
                                {
                                    if (reps == null || !reps.Any())
                                    {
                                        return c;
                                    }

                                    return reps.Count(r => r.IsEnabled);
                                })
                            .ToReadOnlyReactiveProperty();

                        break;
                    // Mirror of the InnerLeft case, using right adduction results and count.
                    case PaddleSide.InnerRight:
                        MaxForce = groinBarTrainingContext?
                            .ObserveProperty(t => t.MaxAdduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, true))
                            .ToReadOnlyReactiveProperty();
                        LiveMaxForce = groinBarTrainingContext
                            .ObserveProperty(t => t.LiveMaxAdduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, true))
                            .ToReadOnlyReactiveProperty();
                        var repRightAdduction = groinBarTrainingContext
                            .ObserveProperty(t => t.RepRightAdductionResults);
                        IsLiveMaxForceVisible = IsOneForce
                            .CombineLatest(repRightAdduction, (d, r) => d && !(r.Count > 0))
                            .CombineLatest(hasTestRun, (a, b) => a & b)
                            .ToReadOnlyReactiveProperty();
                        RepetitionCount = groinBarTrainingContext
                            .ObserveProperty(c => c.RepRightAdductionResults)
                            .CombineLatest(groinBarTrainingContext
                                    .ObserveProperty(c => c.RepRightAdductionCount),
                                (reps, c) =>
                                {
                                    if (reps == null || !reps.Any())
                                    {
                                        return c;
                                    }

                                    return reps.Count(r => r.IsEnabled);
                                })
                            .ToReadOnlyReactiveProperty();

                        break;
                    // Outer left: abduction maxima with left abduction results and count.
                    case PaddleSide.OuterLeft:
                        MaxForce = groinBarTrainingContext?
                            .ObserveProperty(t => t.MaxAbduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, false))
                            .ToReadOnlyReactiveProperty();
                        LiveMaxForce = groinBarTrainingContext
                            .ObserveProperty(t => t.LiveMaxAbduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, false))
                            .ToReadOnlyReactiveProperty();
                        var repLeftAbduction = groinBarTrainingContext
                            .ObserveProperty(t => t.RepLeftAbductionResults);
                        IsLiveMaxForceVisible = IsOneForce
                            .CombineLatest(repLeftAbduction, (d, r) => d && !(r.Count > 0))
                            .CombineLatest(hasTestRun, (a, b) => a & b)
                            .ToReadOnlyReactiveProperty();
                        RepetitionCount = groinBarTrainingContext
                            .ObserveProperty(c => c.RepLeftAbductionResults)
                            .CombineLatest(groinBarTrainingContext
                                    .ObserveProperty(c => c.RepLeftAbductionCount),
                                (reps, c) =>
                                {
                                    if (reps == null || !reps.Any())
                                    {
                                        return c;
                                    }

                                    return reps.Count(r => r.IsEnabled);
                                })
                            .ToReadOnlyReactiveProperty();

                        break;
                    // Outer right: abduction maxima with right abduction results and count.
                    case PaddleSide.OuterRight:
                        MaxForce = groinBarTrainingContext?
                            .ObserveProperty(t => t.MaxAbduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, true))
                            .ToReadOnlyReactiveProperty();
                        LiveMaxForce = groinBarTrainingContext
                            .ObserveProperty(t => t.LiveMaxAbduction)
                            .Select(m => new ForceFullControlViewModel(m, Resources.Max, true))
                            .ToReadOnlyReactiveProperty();
                        var repRightAbduction = groinBarTrainingContext
                            .ObserveProperty(t => t.RepRightAbductionResults);
                        IsLiveMaxForceVisible = IsOneForce
                            .CombineLatest(repRightAbduction, (d, r) => d && !(r.Count > 0))
                            .CombineLatest(hasTestRun, (a, b) => a & b)
                            .ToReadOnlyReactiveProperty();
                        RepetitionCount = groinBarTrainingContext
                            .ObserveProperty(c => c.RepRightAbductionResults)
                            .CombineLatest(groinBarTrainingContext
                                    .ObserveProperty(c => c.RepRightAbductionCount),
                                (reps, c) =>
                                {
                                    if (reps == null || !reps.Any())
                                    {
                                        return c;
                                    }

                                    return reps.Count(r => r.IsEnabled);
                                })
                            .ToReadOnlyReactiveProperty();

                        break;
                    // Any other paddle side leaves the single-force properties null, the same as a
                    // test that is not single-force.
                    default:
                        MaxForce = null;
                        LiveMaxForce = null;
                        IsLiveMaxForceVisible = null;
                        RepetitionCount = null;
                        break;
                }
            }

            // The four properties have plain private setters that raise nothing, so bindings learn
            // of the new instances only through these calls; they run on every path, including
            // when the properties were set to null.
            RaisePropertyChanged(nameof(MaxForce));
            RaisePropertyChanged(nameof(LiveMaxForce));
            RaisePropertyChanged(nameof(IsLiveMaxForceVisible));
            RaisePropertyChanged(nameof(RepetitionCount));
        }
    }
}
