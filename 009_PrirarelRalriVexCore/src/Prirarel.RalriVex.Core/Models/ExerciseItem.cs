/*
 * Models one exercise of a training program as a bindable, self-validating item, and works out its
 * force target zone and work target from either a manual goal or the athlete's test history. The
 * force goal drives everything else: ActualForceGoal feeds ToleranceForce, TargetLow, TargetHigh
 * and WorkTarget, and each setter that changes an input raises these derived properties again
 * through RaiseTargetsChanged. Test histories are fetched from the NordBord or GroinBar service
 * through GetTargetsAsync or UpdateTestHistories, and only the non-manual force targets read them.
 * An owned ExerciseProgress counts repetitions while the exercise is trained, and its changes are
 * forwarded as RepIndex, IsRepDone and IsCompleted. Validation runs through the IDataErrorInfo
 * indexer, which gates the complete-editing command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// An exercise of a training program: what to do (joint, movement, position, laterality, contraction type), how
    /// often (reps, contraction and rest times) and how hard (the force target: a manual force goal or a percentage of
    /// the athlete's max/rolling average from the test history, with a tolerance), with its progress while trained.
    /// </summary>
    public class ExerciseItem : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// The first entry is the default unit the parameterless constructor gives ForceGoalUnit.
        /// </summary>
        public static readonly IReadOnlyCollection<string> ForceGoalUnits =
            new List<string> { Constants.Constants.NewtonUnit }.AsReadOnly();

        /// <summary>
        /// The first entry, percentage, is the default ToleranceUnit; ToleranceForce treats any
        /// other unit as newtons.
        /// </summary>
        public static readonly IReadOnlyCollection<string> ToleranceUnits =
            new List<string> { Constants.Constants.PercentageUnit, Constants.Constants.NewtonUnit }.AsReadOnly();

        /// <summary>
        /// The property names ErrorList runs through the indexer; a property missing here is never
        /// counted in ErrorCount or Error.
        /// </summary>
        private static readonly string[] ValidatedProperties =
        {
            nameof(Joint), nameof(Movement), nameof(Position), nameof(Laterality), nameof(Reps), nameof(ForceGoal),
            nameof(AthletePercentage), nameof(Tolerance)
        };

        private Guid id;
        private Joint joint;
        private Movement movement;
        private ContractionType contractionType;
        private ExercisePosition position;
        private Laterality laterality;
        private double externalLoad;
        private WeightUnit externalLoadUnit;
        private int reps;
        private ForceTargetModel forceTarget;
        private double forceGoal;
        private string forceGoalUnit;
        private double athletePercentage;
        private double tolerance;
        private string toleranceUnit;
        private TimeSpan contractionTime;
        private TimeSpan restTime;
        private TimeSpan restAfterSet;
        private ExerciseConfig exerciseConfig;
        private TestTypeItem testType;
        private bool isEditable;
        private IReadOnlyList<BaseAthleteTestHistory> testHistories;
        private ICommand completeEditingCommand;
        /// <summary>
        /// Used only by WorkTarget; InitializeProgress replaces it, and 50 matches the default
        /// frequency of PeekProgress and MakeProgress.
        /// </summary>
        private int frequency = 50;

        /// <summary>
        /// Every other constructor chains here, so ForceTargets, the default force target and the
        /// progress object exist before any field is overwritten.
        /// </summary>
        public ExerciseItem()
        {
            this.id = Guid.NewGuid();
            this.reps = 1;
            this.forceGoal = 100d;
            this.forceGoalUnit = ForceGoalUnits.First();
            this.athletePercentage = 0.75;
            this.toleranceUnit = ToleranceUnits.First();
            // The force targets must be in place before forceTarget is picked, because both the
            // default and the lookup in the full constructor search this collection.
            this.ForceTargets = ForceTargetModel.GetAvailableForceTargets();
            this.forceTarget = this.ForceTargets.First();
            this.ExerciseProgress = new ExerciseProgress(this);
            // Subscribed once here, so progress changes surface as RepIndex, IsRepDone and
            // IsCompleted for the item's whole life.
            this.ExerciseProgress.PropertyChanged += this.ExerciseProgress_PropertyChanged;
        }

        /// <summary>
        /// Passes no config, not completed and not editable to the full constructor, then fills the
        /// three fields that constructor does not take.
        /// </summary>
        public ExerciseItem(
            Joint joint, Movement movement, ContractionType contractionType, ExercisePosition position, Laterality laterality,
            double externalLoad, WeightUnit externalLoadUnit, int reps, ForceTarget forceTarget, double forceGoal, string forceGoalUnit,
            double athletePercentage, double tolerance, string toleranceUnit, TimeSpan contractionTime, TimeSpan restTime, TimeSpan restAfterSet)
            : this(joint, movement, position, laterality, reps, forceTarget, forceGoal, forceGoalUnit, athletePercentage, tolerance,
                toleranceUnit, contractionTime, restTime, restAfterSet, null, false, false)
        {
            this.contractionType = contractionType;
            this.externalLoad = externalLoad;
            this.externalLoadUnit = externalLoadUnit;
        }

        /// <summary>
        /// Assigns fields directly rather than through the setters, so no change notifications or
        /// error events fire while the item is being built.
        /// </summary>
        public ExerciseItem(
            Joint joint, Movement movement, ExercisePosition position, Laterality laterality, int reps, ForceTarget forceTarget,
            double forceGoal, string forceGoalUnit, double athletePercentage, double tolerance, string toleranceUnit,
            TimeSpan contractionTime, TimeSpan restTime, TimeSpan restAfterSet, ExerciseConfig exerciseConfig, bool isCompleted, bool isEditable)
            : this()
        {
            this.joint = joint;
            this.movement = movement;
            this.position = position;
            this.laterality = laterality;
            this.reps = reps;
            // Matches the enum value against the available targets; a value with no model falls
            // back to the default first target.
            this.forceTarget = this.ForceTargets.FirstOrDefault(t => t.Value == forceTarget) ?? this.forceTarget;
            this.forceGoal = forceGoal;
            this.forceGoalUnit = forceGoalUnit;
            this.athletePercentage = athletePercentage;
            this.tolerance = tolerance;
            this.toleranceUnit = toleranceUnit;
            this.contractionTime = contractionTime;
            this.restTime = restTime;
            this.restAfterSet = restAfterSet;
            this.exerciseConfig = exerciseConfig;
            // Stored on the progress object, so IsCompleted reads it from there.
            this.ExerciseProgress.IsCompleted = isCompleted;
            this.isEditable = isEditable;
        }

        /// <summary>
        /// The copy gets a new ExerciseProgress that is not completed, so only the definition,
        /// identity, config, test type and history carry over, not training progress.
        /// </summary>
        public ExerciseItem(ExerciseItem source)
            : this(source.Joint, source.Movement, source.ContractionType, source.Position, source.Laterality, source.ExternalLoad,
                source.ExternalLoadUnit, source.Reps, source.ForceTarget?.Value ?? Enums.ForceTarget.Manual, source.ForceGoal,
                source.ForceGoalUnit, source.AthletePercentage, source.Tolerance, source.ToleranceUnit, source.ContractionTime,
                source.RestTime, source.RestAfterSet)
        {
            this.id = source.Id;
            this.exerciseConfig = source.ExerciseConfig;
            this.testType = source.TestType;
            this.isEditable = source.IsEditable;
            // Set through the private setter so the copied history also updates the enabled state
            // of the non-manual targets and raises the target properties.
            this.TestHistories = source.TestHistories;
        }

        public Guid Id
        {
            get => this.id;
            set => this.SetProperty(ref this.id, value);
        }

        public Joint Joint
        {
            get => this.joint;
            // Joint is validated by the indexer, so a change refreshes the error properties and
            // the command's can-execute state.
            set => this.SetProperty(ref this.joint, value, this.RaiseErrorsChanged);
        }

        public Movement Movement
        {
            get => this.movement;
            set => this.SetProperty(ref this.movement, value, () =>
            {
                // Move is derived from Movement and has no setter of its own, so its change must
                // be raised here.
                this.RaisePropertyChanged(nameof(this.Move));
                this.RaiseErrorsChanged();
            });
        }

        /// <summary>
        /// Gets the paddles the movement pushes: the inner ones for an adduction, the outer ones for an abduction.
        /// </summary>
        [IgnoreDataMember]
        public Move Move => this.Movement == Movement.Adduction ? Move.Inner : this.Movement == Movement.Abduction ? Move.Outer : Move.None;

        public ContractionType ContractionType
        {
            get => this.contractionType;
            set => this.SetProperty(ref this.contractionType, value);
        }

        public ExercisePosition Position
        {
            get => this.position;
            set => this.SetProperty(ref this.position, value, this.RaiseErrorsChanged);
        }

        public Laterality Laterality
        {
            get => this.laterality;
            // Laterality picks the side GetHistoryForce reads and doubles the reps in WorkTarget
            // when bilateral, so the targets are raised again.
            set => this.SetProperty(ref this.laterality, value, this.RaiseTargetsChanged);
        }

        public double ExternalLoad
        {
            get => this.externalLoad;
            set => this.SetProperty(ref this.externalLoad, value);
        }

        public WeightUnit ExternalLoadUnit
        {
            get => this.externalLoadUnit;
            set => this.SetProperty(ref this.externalLoadUnit, value);
        }

        public int Reps
        {
            get => this.reps;
            set => this.SetProperty(ref this.reps, value, this.RaiseTargetsChanged);
        }

        /// <summary>
        /// Kept out of data-contract serialization with the other runtime members; ForceTarget
        /// itself is serialized as the selected model.
        /// </summary>
        [IgnoreDataMember]
        public IReadOnlyCollection<ForceTargetModel> ForceTargets { get; }

        public ForceTargetModel ForceTarget
        {
            get => this.forceTarget;
            set => this.SetProperty(ref this.forceTarget, value, this.RaiseTargetsChanged);
        }

        /// <summary>
        /// Gets or sets the force goal of a manual force target.
        /// </summary>
        public double ForceGoal
        {
            get => this.forceGoal;
            set => this.SetProperty(ref this.forceGoal, value, this.RaiseTargetsChanged);
        }

        public string ForceGoalUnit
        {
            get => this.forceGoalUnit;
            set => this.SetProperty(ref this.forceGoalUnit, value);
        }

        /// <summary>
        /// Gets or sets the part (0.75 = 75%) of the athlete's max or rolling average force that is the force goal.
        /// </summary>
        public double AthletePercentage
        {
            get => this.athletePercentage;
            set => this.SetProperty(ref this.athletePercentage, value, this.RaiseTargetsChanged);
        }

        public double Tolerance
        {
            get => this.tolerance;
            set => this.SetProperty(ref this.tolerance, value, this.RaiseTargetsChanged);
        }

        public string ToleranceUnit
        {
            get => this.toleranceUnit;
            set => this.SetProperty(ref this.toleranceUnit, value, this.RaiseTargetsChanged);
        }

        public TimeSpan ContractionTime
        {
            get => this.contractionTime;
            // Only WorkTarget depends on the contraction time.
            set => this.SetProperty(ref this.contractionTime, value, () => this.RaisePropertyChanged(nameof(this.WorkTarget)));
        }

        public TimeSpan RestTime
        {
            get => this.restTime;
            set => this.SetProperty(ref this.restTime, value);
        }

        public TimeSpan RestAfterSet
        {
            get => this.restAfterSet;
            set => this.SetProperty(ref this.restAfterSet, value);
        }

        public ExerciseConfig ExerciseConfig
        {
            get => this.exerciseConfig;
            set => this.SetProperty(ref this.exerciseConfig, value);
        }

        public TestTypeItem TestType
        {
            get => this.testType;
            set => this.SetProperty(ref this.testType, value);
        }

        [IgnoreDataMember]
        public bool IsEditable
        {
            get => this.isEditable;
            set => this.SetProperty(ref this.isEditable, value);
        }

        /// <summary>
        /// Gets the athlete's latest tests of this exercise's test type (see UpdateTestHistories).
        /// </summary>
        [IgnoreDataMember]
        public IReadOnlyList<BaseAthleteTestHistory> TestHistories
        {
            get => this.testHistories;
            private set => this.SetProperty(ref this.testHistories, value, () =>
            {
                // Non-manual targets can be chosen only while there is at least one test; a null
                // or empty history turns them all off, and the manual target is left alone.
                foreach (var target in this.ForceTargets.Where(t => t.Value != Enums.ForceTarget.Manual))
                {
                    target.IsEnabled = value?.Any() == true;
                }

                this.RaiseTargetsChanged();
            });
        }

        /// <summary>
        /// Gets the force goal in newtons: the manual goal, or the athlete percentage of the max or the average of the
        /// maximum forces of the test history (NaN while the history is missing).
        /// </summary>
        [IgnoreDataMember]
        public double ActualForceGoal
        {
            get
            {
                // A null force target is treated as manual here and in NeedsTestHistories.
                var target = this.ForceTarget?.Value ?? Enums.ForceTarget.Manual;
                if (target == Enums.ForceTarget.Manual)
                {
                    return this.ForceGoal;
                }

                // Tests whose force cannot be read give NaN in GetHistoryForce and are dropped
                // here, so they neither lower the average nor block the max.
                var forces = this.TestHistories?.Select(this.GetHistoryForce).Where(f => !double.IsNaN(f)).ToList();
                if (forces == null || forces.Count == 0)
                {
                    return double.NaN;
                }

                // With AthletePercentage 0.75 and forces 400, 480 and 440 N, Max gives 0.75 × 480
                // = 360 N and the rolling average gives 0.75 × 440 = 330 N.
                return this.AthletePercentage * (target == Enums.ForceTarget.Max ? forces.Max() : forces.Average());
            }
        }

        /// <summary>
        /// A goal must be finite and above zero; a manual goal of 0 or a missing history makes it
        /// invalid, and WorkTarget and GetTargetIgnoreMovement test this first.
        /// </summary>
        [IgnoreDataMember]
        public bool IsActualForceGoalValid => this.ActualForceGoal is double goal && !double.IsNaN(goal) && !double.IsInfinity(goal) && goal > 0;

        /// <summary>
        /// With a 360 N goal, a tolerance of 10 in percent gives 360 × 10 / 100 = 36 N; in newtons
        /// the tolerance is used as it stands, so 20 gives 20 N.
        /// </summary>
        [IgnoreDataMember]
        public double ToleranceForce => this.ToleranceUnit == Constants.Constants.PercentageUnit ? this.ActualForceGoal * this.Tolerance / 100d : this.Tolerance;

        /// <summary>
        /// Gets the lower bound of the target zone (force goal less the tolerance).
        /// </summary>
        [IgnoreDataMember]
        public double TargetLow => this.ActualForceGoal - this.ToleranceForce;

        /// <summary>
        /// Gets the upper bound of the target zone (force goal plus the tolerance).
        /// </summary>
        [IgnoreDataMember]
        public double TargetHigh => this.ActualForceGoal + this.ToleranceForce;

        /// <summary>
        /// Gets the work the exercise asks for: the force goal held over every sample of every contraction on each
        /// side trained (the sum the progress's work forces reach).
        /// </summary>
        [IgnoreDataMember]
        public double WorkTarget
        {
            get
            {
                if (!this.IsActualForceGoalValid)
                {
                    return 0d;
                }

                var sideReps = this.Laterality == Laterality.Bilateral ? this.Reps * 2 : this.Reps;
                // Seconds are truncated before multiplying: a 360 N goal at 50 samples per second,
                // a 5.9 s contraction counted as 5 s and 3 bilateral reps (6 sides) gives 360 × 50
                // × 5 × 6 = 540000.
                return this.ActualForceGoal * this.frequency * (int)this.ContractionTime.TotalSeconds * sideReps;
            }
        }

        /// <summary>
        /// Created in the constructor and never replaced, so the subscription to its
        /// PropertyChanged stays valid.
        /// </summary>
        [IgnoreDataMember]
        public ExerciseProgress ExerciseProgress { get; }

        /// <summary>
        /// Reads the progress object's repetition index; changes are forwarded by
        /// ExerciseProgress_PropertyChanged.
        /// </summary>
        [IgnoreDataMember]
        public int RepIndex => this.ExerciseProgress.RepetitionIndex;

        /// <summary>
        /// Done once the repetition index reaches Reps; with Reps 3 the index 3 counts as done.
        /// </summary>
        [IgnoreDataMember]
        public bool IsRepDone => this.ExerciseProgress.RepetitionIndex >= this.Reps;

        /// <summary>
        /// True when the progress was marked completed or every rep is done, whichever comes first.
        /// </summary>
        [IgnoreDataMember]
        public bool IsCompleted => this.ExerciseProgress.IsCompleted || this.IsRepDone;

        /// <summary>
        /// Created on first read; until then RaiseErrorsChanged has no command to notify.
        /// </summary>
        [IgnoreDataMember]
        public ICommand CompleteEditingCommand => this.completeEditingCommand ?? (this.completeEditingCommand = this.CreateCompleteEditingCommand());

        /// <summary>
        /// Builds a fresh list on each read by asking the indexer about every validated property
        /// and keeping the non-empty messages.
        /// </summary>
        [IgnoreDataMember]
        public IReadOnlyCollection<string> ErrorList =>
            ValidatedProperties.Select(p => this[p]).Where(e => !string.IsNullOrEmpty(e)).ToList().AsReadOnly();

        /// <summary>
        /// The command's can-execute test needs this to be zero.
        /// </summary>
        [IgnoreDataMember]
        public int ErrorCount => this.ErrorList.Count;

        /// <summary>
        /// Joins the messages with commas; empty when every validated property passes.
        /// </summary>
        [IgnoreDataMember]
        public string Error => string.Join(", ", this.ErrorList);

        /// <summary>
        /// Returns a localized message for an invalid property and an empty string for a valid or
        /// unknown one.
        /// </summary>
        [IgnoreDataMember]
        public string this[string columnName]
        {
            get
            {
                bool isInvalid;
                switch (columnName)
                {
                    case nameof(this.Joint):
                        // Rejects the explicit Invalid value and any number cast into the enum
                        // that has no name; the same rule holds for movement, position and
                        // laterality.
                        isInvalid = this.Joint == Joint.Invalid || !this.Joint.IsDefined();
                        break;
                    case nameof(this.Movement):
                        isInvalid = this.Movement == Movement.Invalid || !this.Movement.IsDefined();
                        break;
                    case nameof(this.Position):
                        isInvalid = this.Position == ExercisePosition.Invalid || !this.Position.IsDefined();
                        break;
                    case nameof(this.Laterality):
                        isInvalid = this.Laterality == Laterality.Invalid || !this.Laterality.IsDefined();
                        break;
                    case nameof(this.Reps):
                        isInvalid = this.Reps < 1;
                        break;
                    case nameof(this.ForceGoal):
                        // Written as not greater than zero so NaN also fails; it is checked only
                        // for a manual target, and a null target skips it.
                        isInvalid = this.ForceTarget?.Value == Enums.ForceTarget.Manual && !(this.ForceGoal > 0);
                        break;
                    case nameof(this.AthletePercentage):
                        // Checked for every target that is not manual, a null target included, so
                        // a null target with a zero percentage is reported invalid.
                        isInvalid = this.ForceTarget?.Value != Enums.ForceTarget.Manual && !(this.AthletePercentage > 0);
                        break;
                    case nameof(this.Tolerance):
                        // A tolerance of zero is allowed; negatives and NaN are not.
                        isInvalid = !(this.Tolerance >= 0);
                        break;
                    default:
                        isInvalid = false;
                        break;
                }

                // Looks up the resource key made of the prefix and the property name, falling back
                // to English text such as Invalid Reps.
                return isInvalid ? StringUtils.GetAppResourceString("InvalidExerciseItem" + columnName, "Invalid " + columnName) : string.Empty;
            }
        }

        /// <summary>
        /// Same as the copy constructor: the clone keeps the id and history but starts with fresh
        /// progress.
        /// </summary>
        public static ExerciseItem Clone(ExerciseItem exerciseItem)
        {
            return new ExerciseItem(exerciseItem);
        }

        /// <summary>
        /// Gets the target zone of the exercise whatever its movement; false where it has no valid force goal.
        /// </summary>
        public static bool GetTargetIgnoreMovement(ExerciseItem exerciseItem, out double targetLow, out double targetHigh)
        {
            // Both outputs are zeroed first so callers get defined values even when false is
            // returned.
            targetLow = 0;
            targetHigh = 0;
            if (exerciseItem == null || !exerciseItem.IsActualForceGoalValid)
            {
                return false;
            }

            targetLow = exerciseItem.TargetLow;
            targetHigh = exerciseItem.TargetHigh;
            return true;
        }

        public void InitializeProgress(int frequency)
        {
            // Stored before the progress is initialized so the WorkTarget raised below already
            // uses the new frequency.
            this.frequency = frequency;
            this.ExerciseProgress.Initialize(frequency);
            this.RaisePropertyChanged(nameof(this.WorkTarget));
        }

        public bool PeekProgress(IEnumerable<RawForceDataExtended> data, int frequency = 50)
        {
            // Passes the samples and their frequency straight to the progress object, which
            // decides the result.
            return this.ExerciseProgress.PeekProgress(data, frequency);
        }

        public bool MakeProgress(IEnumerable<RawForceDataExtended> data, int frequency = 50)
        {
            return this.ExerciseProgress.MakeProgress(data, frequency);
        }

        /// <summary>
        /// Finds the exercise config of the joint, movement, position and laterality (again, where forced).
        /// </summary>
        public ExerciseConfig EnsureExerciseConfig(IGroinBarExerciseConfigFinder exerciseConfigFinder, bool forceUpdate)
        {
            // A null finder leaves the current config unchanged even when an update is forced.
            if ((this.ExerciseConfig == null || forceUpdate) && exerciseConfigFinder != null)
            {
                // The config depends on joint, movement, position and laterality, so a change to
                // any of these needs a forced update to be picked up.
                this.ExerciseConfig = exerciseConfigFinder.FindExerciseConfig(this.Joint, this.Movement, this.Position, this.Laterality);
            }

            return this.ExerciseConfig;
        }

        /// <summary>
        /// Finds the NordBord test type of the exercise's movement and position.
        /// </summary>
        public TestTypeItem GetNordBordTestType(IEnumerable<TestTypeItem> testTypes)
        {
            // Stores the match, which may be null when no test type fits; callers then fall back
            // to an empty id.
            this.TestType = this.ToTestType(testTypes);
            return this.TestType;
        }

        public async Task UpdateTestHistories(INordBordApiService nordBordApiService, AthleteContext athleteContext, int count, IEnumerable<TestTypeItem> testTypes)
        {
            // With no matching test type the id is empty, and UpdateTestHistoriesAsync then sets
            // an empty history without calling the service.
            var testTypeId = this.GetNordBordTestType(testTypes)?.Id ?? Guid.Empty;
            await this.UpdateTestHistoriesAsync(athleteContext, testTypeId, (teamRegion, athleteId) =>
                nordBordApiService.GetTestHistoryAsync(teamRegion, athleteId, testTypeId, CancellationToken.None, count));
        }

        public async Task UpdateTestHistories(IGroinBarService groinBarService, AthleteContext athleteContext, int count)
        {
            // Read once so the lambda and the test type id see the same config; with no config the
            // id is empty and the lambda, which reads config, is never run.
            var config = this.ExerciseConfig;
            await this.UpdateTestHistoriesAsync<GroinBarAthleteTestHistory>(athleteContext, config?.TestTypeId ?? Guid.Empty, async (teamRegion, athleteId) =>
                (await groinBarService.GetTestHistoryAsync(teamRegion, athleteId, config.TestTypeId, config.TestPositionId, CancellationToken.None))
                    ?.OrderByDescending(h => h.TestDateUTC).Take(count).ToList());
        }

        /// <summary>
        /// Gets the test history the force target needs, where it is missing or an update is forced.
        /// </summary>
        public async Task GetTargetsAsync(INordBordApiService nordBordApiService, AthleteContext athleteContext, IEnumerable<TestTypeItem> testTypes, bool forceUpdate)
        {
            // Fetches only for non-manual targets, and only where nothing was fetched yet or an
            // update is forced; five tests are asked for.
            if (this.NeedsTestHistories(forceUpdate))
            {
                await this.UpdateTestHistories(nordBordApiService, athleteContext, 5, testTypes);
            }
        }

        public async Task GetTargetsAsync(IGroinBarService groinBarService, AthleteContext athleteContext, IGroinBarExerciseConfigFinder exerciseConfigFinder, bool forceUpdate)
        {
            if (this.NeedsTestHistories(forceUpdate))
            {
                // The config must be found first because the GroinBar history is looked up by its
                // test type and position; an existing config is kept.
                this.EnsureExerciseConfig(exerciseConfigFinder, false);
                await this.UpdateTestHistories(groinBarService, athleteContext, 5);
            }
        }

        public override string ToString()
        {
            // Joins the descriptions, or names where none is given, of joint, movement, position
            // and laterality with spaces.
            return $"{this.Joint.GetEnumDescription()} {this.Movement.GetEnumDescription()} {this.Position.GetEnumDescription()} {this.Laterality.GetEnumDescription()}";
        }

        private bool NeedsTestHistories(bool forceUpdate)
        {
            // An empty history counts as fetched; only null, the state before any fetch, triggers
            // a fetch without forceUpdate.
            return (this.ForceTarget?.Value ?? Enums.ForceTarget.Manual) != Enums.ForceTarget.Manual && (forceUpdate || this.TestHistories == null);
        }

        private async Task UpdateTestHistoriesAsync<T>(
            AthleteContext athleteContext, Guid testTypeId, Func<TeamRegion, Guid, Task<IList<T>>> getTestHistory)
            where T : BaseAthleteTestHistory
        {
            // Without a selected athlete or a test type the history is set empty rather than null,
            // so later calls do not fetch again unless forced, and the non-manual targets are
            // disabled.
            var athleteId = athleteContext?.SelectedAthlete?.Id ?? Guid.Empty;
            if (athleteId == Guid.Empty || testTypeId == Guid.Empty)
            {
                this.TestHistories = new List<BaseAthleteTestHistory>();
                return;
            }

            try
            {
                // Reads the team region from the same context, so the athlete and region come from
                // one selection.
                var histories = await getTestHistory(athleteContext.SelectedTeamRegion, athleteId);
                this.TestHistories = histories?.Cast<BaseAthleteTestHistory>().ToList() ?? new List<BaseAthleteTestHistory>();
            }
            catch (Exception ex)
            {
                // A failing fetch is logged and leaves an empty history, so the exercise falls
                // back to an invalid non-manual goal instead of throwing.
                Log.Error(ex, "{UpdateTestHistories} Error:", nameof(this.UpdateTestHistories));
                this.TestHistories = new List<BaseAthleteTestHistory>();
            }
        }

        /// <summary>
        /// Gets the maximum force of a test of the history on the side(s) and paddles the exercise trains.
        /// </summary>
        private double GetHistoryForce(BaseAthleteTestHistory history)
        {
            // NordBord tests carry one force set; GroinBar tests carry inner and outer sets chosen
            // by the exercise's Move.
            ForceSet forceSet;
            switch (history)
            {
                case NordBordAthleteTestHistory nordBord:
                    forceSet = nordBord.ForceSet;
                    break;
                case GroinBarAthleteTestHistory groinBar:
                    // Adduction reads the inner paddles and abduction the outer ones; for any
                    // other movement each side takes the larger of its inner and outer maxima.
                    forceSet = this.Move == Move.Inner ? groinBar.InnerForceSet
                        : this.Move == Move.Outer ? groinBar.OuterForceSet
                        : new ForceSet(Math.Max(groinBar.InnerLeftMaxForce, groinBar.OuterLeftMaxForce), Math.Max(groinBar.InnerRightMaxForce, groinBar.OuterRightMaxForce));
                    break;
                default:
                    // Any other history type has no readable force; ActualForceGoal drops the NaN.
                    return double.NaN;
            }

            // Absolute values are used so the sign of a stored force does not matter; a left and
            // right of 300 and -350 give 350 for a two-sided exercise.
            switch (this.Laterality)
            {
                case Laterality.Left:
                    return Math.Abs(forceSet.Left);
                case Laterality.Right:
                    return Math.Abs(forceSet.Right);
                default:
                    // Bilateral and any other laterality take the stronger side.
                    return Math.Max(Math.Abs(forceSet.Left), Math.Abs(forceSet.Right));
            }
        }

        private ICommand CreateCompleteEditingCommand()
        {
            // Executing only ends editing; it can run while the item has no errors and the passed
            // object, where one is given, passes its IsValid check.
            return new DelegateCommand<DependencyObject>(
                obj => this.IsEditable = false,
                obj => this.ErrorCount == 0 && (obj == null || obj.IsValid()));
        }

        /// <summary>
        /// Raises every property derived from the force goal, then the errors, since ForceGoal and
        /// AthletePercentage are validated against the target.
        /// </summary>
        private void RaiseTargetsChanged()
        {
            this.RaisePropertyChanged(nameof(this.ActualForceGoal));
            this.RaisePropertyChanged(nameof(this.IsActualForceGoalValid));
            this.RaisePropertyChanged(nameof(this.TargetLow));
            this.RaisePropertyChanged(nameof(this.TargetHigh));
            this.RaisePropertyChanged(nameof(this.WorkTarget));
            this.RaiseErrorsChanged();
        }

        private void RaiseErrorsChanged()
        {
            this.RaisePropertyChanged(nameof(this.ErrorList));
            this.RaisePropertyChanged(nameof(this.ErrorCount));
            this.RaisePropertyChanged(nameof(this.Error));
            (this.completeEditingCommand as DelegateCommand<DependencyObject>)?.RaiseCanExecuteChanged();
        }

        private void ExerciseProgress_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new repetition index can change whether all reps are done and so whether the
            // exercise is completed.
            if (e.PropertyName == nameof(Models.ExerciseProgress.RepetitionIndex))
            {
                this.RaisePropertyChanged(nameof(this.RepIndex));
                this.RaisePropertyChanged(nameof(this.IsRepDone));
                this.RaisePropertyChanged(nameof(this.IsCompleted));
            }
            else if (e.PropertyName == nameof(Models.ExerciseProgress.IsCompleted))
            {
                // Marking the progress completed changes only IsCompleted.
                this.RaisePropertyChanged(nameof(this.IsCompleted));
            }
        }
    }
}
