/*
 * Holds a bindable training program: its exercises, scheduled dates, identifiers and a completion
 * threshold. It listens to the exercise collection and to each exercise's PropertyChanged, so that
 * adding or removing exercises, or changing an exercise's WorkTarget, re-raises change
 * notifications for the computed totals. Those totals and the averages are recomputed from the
 * exercises on every read. The subscriptions move with the collection whenever Exercises is
 * replaced, and the finalizer removes them. CreateNewCopy builds copies whose exercises come from
 * ExerciseItem.Clone.
 */
namespace Prirarel.RalriVex.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.Serialization;

    using Prism.Mvvm;

    public class TrainingProgram : BindableBase
    {
        private ObservableCollection<ExerciseItem> exercises;

        private string name;

        private ObservableCollection<DateTime> dateTimes;

        private string groupName;

        private Guid id;

        private string instanceId;

        private Guid sessionId;

        private double workTargetPercentage;

        private DateTime? modifiedDate;

        /// <summary>
        /// Starts with a fresh Guid, empty exercise and date collections, group "Saved" and a 95
        /// percent target.
        /// </summary>
        public TrainingProgram()
            : this(Guid.NewGuid(), null, null, null, null, null)
        {
        }

        public TrainingProgram(
            Guid id, string instanceId, string name, IEnumerable<ExerciseItem> exercises, IEnumerable<DateTime> dateTimes, DateTime? modifiedDate, string groupName = null, double workTargetPercentage = 95)
        {
            this.Id = id;
            this.InstanceId = instanceId;
            this.Name = name;
            // Copies the given dates into a new collection, so later changes to the caller's
            // sequence do not show here; null gives an empty collection.
            this.DateTimes = dateTimes == null
                                 ? new ObservableCollection<DateTime>()
                                 : new ObservableCollection<DateTime>(dateTimes);
            // Assigns through the property so the new collection and its items get their handlers.
            // The exercise objects themselves are shared with the caller's sequence.
            this.Exercises = exercises == null ? new ObservableCollection<ExerciseItem>() : new ObservableCollection<ExerciseItem>(exercises);
            // A null group name becomes "Saved".
            this.GroupName = groupName ?? "Saved";
            this.WorkTargetPercentage = workTargetPercentage;
            this.ModifiedDate = modifiedDate;
        }

        /// <summary>
        /// Copies into new collections but shares the same ExerciseItem objects with the source
        /// program; CreateNewCopy clones exercises instead.
        /// </summary>
        public TrainingProgram(TrainingProgram program)
            : this(program.id, program.InstanceId, program.name, program.exercises, program.dateTimes, program.ModifiedDate, program.groupName, program.workTargetPercentage)
        {
        }

        /// <summary>
        /// Detaches this object's handlers from the current exercise collection and its items.
        /// </summary>
        ~TrainingProgram()
        {
            this.UnhookExercises(this.Exercises);
        }

        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.SetProperty(ref this.id, value);
            }
        }

        public string InstanceId
        {
            get
            {
                return this.instanceId;
            }

            set
            {
                this.SetProperty(ref this.instanceId, value);
            }
        }

        public Guid SessionId
        {
            get
            {
                return this.sessionId;
            }

            set
            {
                this.SetProperty(ref this.sessionId, value);
            }
        }

        public ObservableCollection<ExerciseItem> Exercises
        {
            get
            {
                return this.exercises;
            }

            set
            {
                // The old collection is kept before SetProperty overwrites the field, so its
                // handlers can be detached afterwards.
                var oldExercises = this.exercises;
                // SetProperty returns false when the same collection is assigned again; returning
                // early avoids subscribing the same handlers twice.
                if (!this.SetProperty(ref this.exercises, value))
                {
                    return;
                }

                this.UnhookExercises(oldExercises);

                // Null is allowed and leaves the program without subscriptions.
                if (this.Exercises == null)
                {
                    return;
                }

                // Items already in the collection are hooked here; items added later are hooked in
                // Exercises_CollectionChanged.
                this.Exercises.CollectionChanged += this.Exercises_CollectionChanged;
                foreach (var exercise in this.Exercises)
                {
                    exercise.PropertyChanged += this.ExerciseItem_PropertyChanged;
                }
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.SetProperty(ref this.name, value);
            }
        }

        public ObservableCollection<DateTime> DateTimes
        {
            get
            {
                return this.dateTimes;
            }

            set
            {
                this.SetProperty(ref this.dateTimes, value);
            }
        }

        public DateTime? ModifiedDate
        {
            get
            {
                return this.modifiedDate;
            }

            set
            {
                this.SetProperty(ref this.modifiedDate, value);
            }
        }

        public string GroupName
        {
            get
            {
                return this.groupName;
            }

            set
            {
                this.SetProperty(ref this.groupName, value);
            }
        }

        public double WorkTargetPercentage
        {
            get
            {
                return this.workTargetPercentage;
            }

            set
            {
                this.SetProperty(ref this.workTargetPercentage, value);
                // IsCompleted depends on the threshold, so it is re-raised on every set, even when
                // the value did not change.
                this.RaisePropertyChanged(nameof(this.IsCompleted));
            }
        }

        [IgnoreDataMember]
        public double WorkTargetCombined
        {
            get
            {
                var exercises = this.Exercises;
                // Sum of every exercise's WorkTarget; a null collection gives 0.
                return exercises?.Aggregate(0.0, (double sum, ExerciseItem e) => sum + e.WorkTarget) ?? 0.0;
            }
        }

        [IgnoreDataMember]
        public double ActualWorkVsTargetCombined
        {
            get
            {
                var exercises = this.Exercises;
                var actualWorkCombined = exercises?.Aggregate(0.0, (double sum, ExerciseItem e) => sum + e.ExerciseProgress.WorkForceLeft + e.ExerciseProgress.WorkForceRight) ?? 0.0;
                // Example: work of 45 left and 45 right against a combined target of 100 gives
                // 0.9. A combined target of 0 gives NaN for zero work and infinity for positive
                // work.
                return actualWorkCombined / this.WorkTargetCombined;
            }
        }

        [IgnoreDataMember]
        public bool IsCompleted => this.ActualWorkVsTargetCombined * 100 >= this.WorkTargetPercentage;

        [IgnoreDataMember]
        public double TimeInZoneAverage
        {
            get
            {
                // A null or empty exercise list gives NaN.
                if (this.Exercises?.Any() != true)
                {
                    return double.NaN;
                }

                var sum = 0.0;
                var count = 0;

                // Each side counts on its own and NaN sides are skipped. Example: exercise A left
                // 10, right NaN; exercise B left 20, right 30 gives (10 + 20 + 30) / 3 = 20. If
                // every side is NaN, count stays 0 and the result is NaN.
                foreach (var e in this.Exercises)
                {
                    if (!double.IsNaN(e.ExerciseProgress.TimeInZoneLeftAverage))
                    {
                        sum += e.ExerciseProgress.TimeInZoneLeftAverage;
                        count++;
                    }

                    if (!double.IsNaN(e.ExerciseProgress.TimeInZoneRightAverage))
                    {
                        sum += e.ExerciseProgress.TimeInZoneRightAverage;
                        count++;
                    }
                }

                return sum / count;
            }
        }

        [IgnoreDataMember]
        public double StabilityAverage
        {
            get
            {
                if (this.Exercises?.Any() != true)
                {
                    return double.NaN;
                }

                var sum = 0.0;
                var count = 0;

                // Same scheme as TimeInZoneAverage: non-NaN left and right averages are each
                // counted, and the total is divided by how many were counted.
                foreach (var e in this.Exercises)
                {
                    if (!double.IsNaN(e.ExerciseProgress.StabilityLeftAverage))
                    {
                        sum += e.ExerciseProgress.StabilityLeftAverage;
                        count++;
                    }

                    if (!double.IsNaN(e.ExerciseProgress.StabilityRightAverage))
                    {
                        sum += e.ExerciseProgress.StabilityRightAverage;
                        count++;
                    }
                }

                return sum / count;
            }
        }

        [IgnoreDataMember]
        public bool IsInstanceId => !string.IsNullOrWhiteSpace(this.InstanceId);

        public static List<TrainingProgram> CreateNewCopy(IEnumerable<TrainingProgram> trainingPrograms)
        {
            // A null input yields null rather than an empty list.
            if (trainingPrograms == null)
            {
                return null;
            }

            var newTrainingSessionPlans = new List<TrainingProgram>();
            foreach (var trainingPlan in trainingPrograms)
            {
                // Exercises go through ExerciseItem.Clone, so the copy does not share those
                // ExerciseItem instances with the source. Id, InstanceId and the other values are
                // carried over unchanged.
                var setExercises = new List<ExerciseItem>();
                if (trainingPlan.Exercises != null)
                {
                    foreach (var exercise in trainingPlan.Exercises)
                    {
                        setExercises.Add(ExerciseItem.Clone(exercise));
                    }
                }

                newTrainingSessionPlans.Add(
                    new TrainingProgram(
                        trainingPlan.Id,
                        trainingPlan.InstanceId,
                        trainingPlan.Name,
                        setExercises,
                        trainingPlan.DateTimes,
                        trainingPlan.ModifiedDate,
                        trainingPlan.groupName,
                        trainingPlan.WorkTargetPercentage));
            }

            return newTrainingSessionPlans;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Resets each exercise's progress with the given frequency and then starts a new session
        /// id. Exercises must not be null, or the loop throws NullReferenceException.
        /// </summary>
        public void InitializeExercise(int frequency)
        {
            foreach (var exerciseItem in this.Exercises)
            {
                exerciseItem.InitializeProgress(frequency);
            }

            this.SessionId = Guid.NewGuid();
        }

        public void SetModified()
        {
            // Stamps the change in UTC and clears InstanceId, which turns IsInstanceId false.
            this.ModifiedDate = DateTime.UtcNow;
            this.InstanceId = null;
        }

        /// <summary>
        /// Null-tolerant; removing a handler that was never added does nothing.
        /// </summary>
        private void UnhookExercises(ObservableCollection<ExerciseItem> exercises)
        {
            if (exercises == null)
            {
                return;
            }

            exercises.CollectionChanged -= this.Exercises_CollectionChanged;
            foreach (var exercise in exercises)
            {
                exercise.PropertyChanged -= this.ExerciseItem_PropertyChanged;
            }
        }

        private void Exercises_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset events carry no old items, so the handlers are removed from whatever
            // this.Exercises holds when the event arrives.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var exercise in this.Exercises)
                {
                    exercise.PropertyChanged -= this.ExerciseItem_PropertyChanged;
                }
            }

            // Added and replacing items get the handler; replaced or removed items lose it below.
            if (e.NewItems != null)
            {
                foreach (ExerciseItem exercise in e.NewItems)
                {
                    exercise.PropertyChanged += this.ExerciseItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (ExerciseItem exercise in e.OldItems)
                {
                    exercise.PropertyChanged -= this.ExerciseItem_PropertyChanged;
                }
            }

            // Every collection change re-raises the totals, because adding or removing an exercise
            // changes the sums.
            this.NotifyAggregateChanges();
        }

        private void ExerciseItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to WorkTarget re-raises the totals; other property names raise nothing
            // here.
            if (e.PropertyName == nameof(ExerciseItem.WorkTarget))
            {
                this.NotifyAggregateChanges();
            }
        }

        /// <summary>
        /// Re-raises the three work-based computed properties. TimeInZoneAverage and
        /// StabilityAverage are not raised.
        /// </summary>
        private void NotifyAggregateChanges()
        {
            this.RaisePropertyChanged(nameof(this.WorkTargetCombined));
            this.RaisePropertyChanged(nameof(this.ActualWorkVsTargetCombined));
            this.RaisePropertyChanged(nameof(this.IsCompleted));
        }
    }
}
