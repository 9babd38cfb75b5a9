/*
 * Tracks progress through one exercise as a list of per-repetition records, built from the parent
 * exercise's repetition count, contraction time and laterality. Initialize must run first: it
 * creates one ExerciseRepetitionProgress per repetition and arms the sample countdown that
 * PeekProgress uses. Incoming force samples are filtered to those inside the exercise's target
 * band and handed to the repetition at RepetitionIndex. The summary properties aggregate left and
 * right statistics over all repetitions. Progress updates run under a lock shared by every
 * instance, and callers refresh summary bindings through NotifySummary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class ExerciseProgress : BindableBase
    {
        /// <summary>
        /// Supplies the target band, laterality, repetition count and contraction time. The
        /// parameterless constructor leaves this null, so Initialize, PeekProgress and the extended
        /// MakeProgress need an instance built with an ExerciseItem.
        /// </summary>
        private readonly ExerciseItem parentExerciseItem;
        private ObservableCollection<ExerciseRepetitionProgress> repetitionProgresses;
        private int repetitionIndex;
        private bool isCompleted;
        /// <summary>
        /// The number of in-band samples PeekProgress still has to see before it reports progress.
        /// It starts at the frequency times TimeToMakeProgress.
        /// </summary>
        private int dataCountToMakeProgress;

        public ExerciseProgress()
        {
            id = Guid.Empty;
            // MinValue marks the date as unset; UpdateDateTime replaces it with the current time
            // if no repetition supplies one.
            dateTime = DateTimeOffset.MinValue;
            repetitionProgresses = new ObservableCollectionEx<ExerciseRepetitionProgress>();
            repetitionIndex = 0;
        }

        public ExerciseProgress(ExerciseItem exerciseItem) : this()
        {
            parentExerciseItem = exerciseItem;
        }

        /// <summary>
        /// The lock is static, so MakeProgress calls on different instances also wait for each
        /// other, not only calls on the same instance.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// One second of data, which at the default 50 Hz is 50 samples.
        /// </summary>
        private static readonly TimeSpan TimeToMakeProgress = TimeSpan.FromSeconds(1);

        private Guid id;
        public Guid Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        /// <summary>
        /// Null when the list is empty or the index has moved past the last repetition, because
        /// ElementAtOrDefault returns null there.
        /// </summary>
        public ExerciseRepetitionProgress CurrentRepetitionProgress =>
            RepetitionProgresses?.ElementAtOrDefault(RepetitionIndex);

        private DateTimeOffset dateTime;
        public DateTimeOffset DateTime
        {
            get => dateTime;
            set => SetProperty(ref dateTime, value);
        }

        public bool IsCompleted
        {
            get => isCompleted;
            set => SetProperty(ref isCompleted, value);
        }

        public ObservableCollection<ExerciseRepetitionProgress> RepetitionProgresses
        {
            get => repetitionProgresses;
            set => SetProperty(ref repetitionProgresses, value);
        }

        public int RepetitionIndex
        {
            get => repetitionIndex;
            // The callback runs only when the index actually changes, and it refreshes the two
            // properties derived from it.
            set => SetProperty(ref repetitionIndex, value, () =>
            {
                RaisePropertyChanged(nameof(IsLeftOrRight));
                RaisePropertyChanged(nameof(CurrentRepetitionProgress));
            });
        }

        /// <summary>
        /// True on even indexes. In alternating mode Initialize puts left repetitions at even
        /// indexes, so this tells which side the current repetition uses.
        /// </summary>
        public bool IsLeftOrRight => RepetitionIndex % 2 == 0;

        [IgnoreDataMember]
        public double StabilityLeftAverage
        {
            get
            {
                // A mean over the repetitions whose value is not NaN, so 0.8, NaN and 0.6 give
                // (0.8 + 0.6) / 2 = 0.7. With no such repetition the result is 0 / 0, which is
                // NaN.
                double sum = 0;
                int cnt = 0;
                foreach (var item in repetitionProgresses)
                {
                    if (double.IsNaN(item.StabilityLeft))
                        continue;
                    sum += item.StabilityLeft;
                    ++cnt;
                }

                return sum / cnt;
            }
        }

        [IgnoreDataMember]
        public double StabilityRightAverage
        {
            get
            {
                // The same NaN-skipping mean as the left side, applied to right stability.
                double sum = 0;
                int cnt = 0;
                foreach (var item in repetitionProgresses)
                {
                    if (double.IsNaN(item.StabilityRight))
                        continue;
                    sum += item.StabilityRight;
                    ++cnt;
                }

                return sum / cnt;
            }
        }

        [IgnoreDataMember]
        public double TimeInZoneLeftAverage
        {
            get
            {
                // The same NaN-skipping mean, applied to left time in zone. An empty list gives
                // NaN.
                double sum = 0;
                int cnt = 0;
                foreach (var item in repetitionProgresses)
                {
                    if (double.IsNaN(item.TimeInZoneLeft))
                        continue;
                    sum += item.TimeInZoneLeft;
                    ++cnt;
                }

                return sum / cnt;
            }
        }

        [IgnoreDataMember]
        public double TimeInZoneRightAverage
        {
            get
            {
                // The same NaN-skipping mean, applied to right time in zone.
                double sum = 0;
                int cnt = 0;
                foreach (var item in repetitionProgresses)
                {
                    if (double.IsNaN(item.TimeInZoneRight))
                        continue;
                    sum += item.TimeInZoneRight;
                    ++cnt;
                }

                return sum / cnt;
            }
        }

        [IgnoreDataMember]
        public double WorkForceLeft
        {
            get
            {
                // Sums every total that is not NaN. The flag is set as soon as any one total is
                // NaN, so NaN is returned only when at least one total is NaN and the others add
                // up to zero. Totals NaN, 5 and 3 give 8, while NaN and 0 give NaN, and an empty
                // list gives 0.
                double sum = 0;
                bool isAllNaN = false;
                foreach (var item in repetitionProgresses)
                {
                    if (double.IsNaN(item.WorkForcesLeftTotal))
                        isAllNaN = true;
                    else
                    {
                        sum += item.WorkForcesLeftTotal;
                    }
                }

                if (isAllNaN && sum == 0)
                {
                    return double.NaN;
                }

                return sum;
            }
        }

        [IgnoreDataMember]
        public double WorkForceRight
        {
            get
            {
                // Follows the same rule as WorkForceLeft for the right-side totals.
                double sum = 0;
                bool isAllNaN = false;
                foreach (var item in repetitionProgresses)
                {
                    if (double.IsNaN(item.WorkForcesRightTotal))
                        isAllNaN = true;
                    else
                    {
                        sum += item.WorkForcesRightTotal;
                    }
                }

                if (isAllNaN && sum == 0)
                {
                    return double.NaN;
                }

                return sum;
            }
        }

        public void Initialize(int frequency = 50)
        {
            Id = Guid.NewGuid();
            var exerciseItem = parentExerciseItem;
            // Samples per repetition for each side: the frequency times the whole seconds of
            // contraction time. The cast drops the fraction, so 2.9 seconds at 50 Hz gives 100.
            var dataSizeForADuration = frequency * (int)exerciseItem.ContractionTime.TotalSeconds;
            RepetitionIndex = 0;
            // Clears the list in place rather than replacing it, so views stay bound to the same
            // collection instance.
            repetitionProgresses.Clear();

            // Arms the PeekProgress countdown. At the default 50 Hz this is 50 samples.
            dataCountToMakeProgress = frequency * (int)TimeToMakeProgress.TotalSeconds;

            // A laterality other than these four leaves the list empty, so the next MakeProgress
            // call finds the index past the end and marks the exercise completed.
            switch (exerciseItem.Laterality)
            {
                case Laterality.Bilateral:
                    // Both sides expect the full sample count in every repetition.
                    for (int i = 0; i < exerciseItem.Reps; ++i)
                    {
                        repetitionProgresses.Add(new ExerciseRepetitionProgress(dataSizeForADuration, dataSizeForADuration));
                    }
                    break;
                case Laterality.UnilateralAlternating:
                    // Starts on the left, so repetitions 0, 2 and 4 are left and 1, 3 and 5 are
                    // right, which matches IsLeftOrRight. The idle side gets a size of 0.
                    bool isLeft = true;
                    for (int i = 0; i < exerciseItem.Reps; ++i)
                    {
                        if (isLeft)
                            repetitionProgresses.Add(new ExerciseRepetitionProgress(dataSizeForADuration, 0));
                        else
                            repetitionProgresses.Add(new ExerciseRepetitionProgress(0, dataSizeForADuration));
                        isLeft = !isLeft;
                    }
                    break;
                case Laterality.Left:
                    for (int i = 0; i < exerciseItem.Reps; ++i)
                    {
                        repetitionProgresses.Add(new ExerciseRepetitionProgress(dataSizeForADuration, 0));
                    }
                    break;
                case Laterality.Right:
                    for (int i = 0; i < exerciseItem.Reps; ++i)
                    {
                        repetitionProgresses.Add(new ExerciseRepetitionProgress(0, dataSizeForADuration));
                    }
                    break;
            }

            // Clear and Add change the collection in place. This notice also updates bindings on
            // the property itself.
            RaisePropertyChanged(nameof(RepetitionProgresses));
            IsCompleted = false;
        }

        /// <summary>
        /// Reports whether in-band samples have covered TimeToMakeProgress. The band test is
        /// inclusive, and a side counts when either its inner or its outer force lies in the band.
        /// Bilateral exercises need both sides in the band on the same sample, and alternating
        /// exercises test the side chosen by IsLeftOrRight.
        /// </summary>
        public bool PeekProgress(IEnumerable<RawForceDataExtended> data, int frequency = 50)
        {
            var exerciseItem = parentExerciseItem;
            var low = exerciseItem.TargetLow;
            var high = exerciseItem.TargetHigh;
            bool isValidData = false;
            IEnumerable<RawForceDataExtended> input = null;
            switch (exerciseItem.Laterality)
            {
                case Laterality.Bilateral:
                    input = data.Where(
                        o =>
                            ((low <= o.InnerLeftForce && o.InnerLeftForce <= high) ||
                             (low <= o.OuterLeftForce && o.OuterLeftForce <= high)) &&
                            ((low <= o.InnerRightForce && o.InnerRightForce <= high) ||
                             (low <= o.OuterRightForce && o.OuterRightForce <= high)));
                    isValidData = input.Any();
                    break;
                case Laterality.UnilateralAlternating:
                    if (IsLeftOrRight)
                        input = data.Where(
                            o =>
                            (low <= o.InnerLeftForce && o.InnerLeftForce <= high) ||
                            (low <= o.OuterLeftForce && o.OuterLeftForce <= high));
                    else
                        input = data.Where(
                            o =>
                            (low <= o.InnerRightForce && o.InnerRightForce <= high) ||
                            (low <= o.OuterRightForce && o.OuterRightForce <= high));
                    isValidData = input.Any();
                    break;
                case Laterality.Left:
                    input = data.Where(
                        o =>
                        (low <= o.InnerLeftForce && o.InnerLeftForce <= high) ||
                        (low <= o.OuterLeftForce && o.OuterLeftForce <= high));
                    isValidData = input.Any();
                    break;
                case Laterality.Right:
                    input = data.Where(
                        o =>
                        (low <= o.InnerRightForce && o.InnerRightForce <= high) ||
                        (low <= o.OuterRightForce && o.OuterRightForce <= high));
                    isValidData = input.Any();
                    break;
            }

            // With frequency 50 the countdown starts at 50, and batches of 20 in-band samples take
            // it to 30, 10 and then -10, when true is returned. A batch with no in-band sample
            // resets the countdown to the full count, so the in-band time must not be broken by
            // such a batch.
            if (isValidData)
            {
                var inputCount = input != null ? input.Count() : 0;
                dataCountToMakeProgress -= inputCount;
                // The countdown is not rearmed here. After it reaches zero, each further batch
                // with in-band samples also returns true, until a batch with none resets it or
                // Initialize runs again.
                if (dataCountToMakeProgress <= 0)
                    return true;
            }
            else
            {
                // The reset uses this call's frequency, which can differ from the one passed to
                // Initialize.
                dataCountToMakeProgress = frequency*(int) TimeToMakeProgress.TotalSeconds;
            }

            return false;
        }

        public bool MakeProgress(IEnumerable<RawForceData> data, int frequency = 50)
        {
            var exerciseItem = parentExerciseItem;
            // Returns false without taking the lock for null or empty data, a non-positive
            // frequency, a missing or already completed exercise, or a contraction type of None.
            if (data == null || !data.Any() || frequency <= 0 || exerciseItem == null || exerciseItem.IsCompleted ||
                exerciseItem.ContractionType == ContractionType.None)
                return false;

            lock (LockObject)
            {
                // Once the index passes the last repetition, the exercise is flagged complete and
                // no data is applied.
                if (repetitionIndex >= RepetitionProgresses.Count)
                {
                    IsCompleted = true;
                    return false;
                }

                bool isUpdated = false;
                switch (exerciseItem.ContractionType)
                {
                    case ContractionType.Force:
                        break;
                    case ContractionType.ForceTimeIntegral:
                        break;
                    case ContractionType.Time:
                        break;
                    case ContractionType.TargetArea:
                        break;
                    case ContractionType.None:
                    default:
                        return false;
                }

                if (isUpdated)
                {
                    UpdateDateTime();
                    RaisePropertyChanged(nameof(RepetitionProgresses));
                }

                return isUpdated;
            }
        }

        public bool MakeProgress(IEnumerable<RawForceDataExtended> data, int frequency = 50)
        {
            var exerciseItem = parentExerciseItem;

            lock (LockObject)
            {
                // The field is read once, so the bounds check and the indexing below use the same
                // value inside the lock.
                var repIndex = repetitionIndex;
                if (repIndex >= RepetitionProgresses.Count)
                {
                    IsCompleted = true;
                    return false;
                }

                var low = exerciseItem.TargetLow;
                var high = exerciseItem.TargetHigh;
                bool isUpdated = false;
                switch (exerciseItem.Laterality)
                {
                    case Laterality.Bilateral:
                        // For each sample where either left sensor lies within low to high, the
                        // inner reading is taken if it is in the band, otherwise the outer one.
                        // With low 10, high 20, inner 25 and outer 15, the value is 15. The right
                        // sequence is built the same way, and out-of-band samples are dropped.
                        // These queries are deferred and run only when the repetition enumerates
                        // them.
                        IEnumerable<double> trgtLeft = data.Where(
                            o =>
                                ((low <= o.InnerLeftForce && o.InnerLeftForce <= high) ||
                                 (low <= o.OuterLeftForce && o.OuterLeftForce <= high)))
                            .Select(o =>
                                {
                                    double trgt = 0.0;
                                    if ((low <= o.InnerLeftForce && o.InnerLeftForce <= high))
                                        trgt = o.InnerLeftForce;
                                    else if ((low <= o.OuterLeftForce && o.OuterLeftForce <= high))
                                        trgt = o.OuterLeftForce;
                                    return trgt;
                                });
                        IEnumerable<double> trgtRight = data.Where(
                            o =>
                                ((low <= o.InnerRightForce && o.InnerRightForce <= high) ||
                                 (low <= o.OuterRightForce && o.OuterRightForce <= high)))
                            .Select(o =>
                                {
                                    double trgt = 0.0;
                                    if ((low <= o.InnerRightForce && o.InnerRightForce <= high))
                                        trgt = o.InnerRightForce;
                                    else if ((low <= o.OuterRightForce && o.OuterRightForce <= high))
                                        trgt = o.OuterRightForce;
                                    return trgt;
                                });

                        // The current repetition receives the raw batch and both filtered
                        // sequences, and its return value decides whether the timestamp and list
                        // notice follow. RepetitionIndex is not advanced by this method.
                        isUpdated = RepetitionProgresses[repIndex].MakeProgress(data, trgtLeft, trgtRight);
                        break;
                    case Laterality.UnilateralAlternating:
                        // Even indexes feed only the left side and odd indexes only the right, and
                        // null is passed for the idle side.
                        if (IsLeftOrRight)
                        {
                            trgtLeft = data.Where(
                                o =>
                                    ((low <= o.InnerLeftForce && o.InnerLeftForce <= high) ||
                                     (low <= o.OuterLeftForce && o.OuterLeftForce <= high)))
                                .Select(o =>
                                    {
                                        double trgt = 0.0;
                                        if ((low <= o.InnerLeftForce && o.InnerLeftForce <= high))
                                            trgt = o.InnerLeftForce;
                                        else if ((low <= o.OuterLeftForce && o.OuterLeftForce <= high))
                                            trgt = o.OuterLeftForce;
                                        return trgt;
                                    });
                            isUpdated = RepetitionProgresses[repIndex].MakeProgress(data, trgtLeft, null);
                        }
                        else
                        {
                            trgtRight = data.Where(
                                o =>
                                    ((low <= o.InnerRightForce && o.InnerRightForce <= high) ||
                                     (low <= o.OuterRightForce && o.OuterRightForce <= high)))
                                .Select(o =>
                                    {
                                        double trgt = 0.0;
                                        if ((low <= o.InnerRightForce && o.InnerRightForce <= high))
                                            trgt = o.InnerRightForce;
                                        else if ((low <= o.OuterRightForce && o.OuterRightForce <= high))
                                            trgt = o.OuterRightForce;
                                        return trgt;
                                    });
                            isUpdated = RepetitionProgresses[repIndex].MakeProgress(data, null, trgtRight);
                        }
                        break;
                    // Single-sided exercises pass null for the other side on every repetition.
                    case Laterality.Left:
                        trgtLeft = data.Where(
                            o =>
                                ((low <= o.InnerLeftForce && o.InnerLeftForce <= high) ||
                                 (low <= o.OuterLeftForce && o.OuterLeftForce <= high)))
                            .Select(o =>
                                {
                                    double trgt = 0.0;
                                    if ((low <= o.InnerLeftForce && o.InnerLeftForce <= high))
                                        trgt = o.InnerLeftForce;
                                    else if ((low <= o.OuterLeftForce && o.OuterLeftForce <= high))
                                        trgt = o.OuterLeftForce;
                                    return trgt;
                                });
                        isUpdated = RepetitionProgresses[repIndex].MakeProgress(data, trgtLeft, null);
                        break;
                    case Laterality.Right:
                        trgtRight = data.Where(
                            o =>
                                ((low <= o.InnerRightForce && o.InnerRightForce <= high) ||
                                 (low <= o.OuterRightForce && o.OuterRightForce <= high)))
                            .Select(o =>
                                {
                                    double trgt = 0.0;
                                    if ((low <= o.InnerRightForce && o.InnerRightForce <= high))
                                        trgt = o.InnerRightForce;
                                    else if ((low <= o.OuterRightForce && o.OuterRightForce <= high))
                                        trgt = o.OuterRightForce;
                                    return trgt;
                                });
                        isUpdated = RepetitionProgresses[repIndex].MakeProgress(data, null, trgtRight);
                        break;
                }

                // Only a repetition that reports a change updates the timestamp and notifies
                // bindings of the list.
                if (isUpdated)
                {
                    UpdateDateTime();
                    RaisePropertyChanged(nameof(RepetitionProgresses));
                }

                return isUpdated;
            }
        }

        /// <summary>
        /// The summary properties are computed on each read and raise no notices of their own.
        /// Callers invoke this after progress so that views bound to them refresh.
        /// </summary>
        public void NotifySummary()
        {
            RaisePropertyChanged(nameof(StabilityLeftAverage));
            RaisePropertyChanged(nameof(StabilityRightAverage));
            RaisePropertyChanged(nameof(TimeInZoneLeftAverage));
            RaisePropertyChanged(nameof(TimeInZoneRightAverage));
            RaisePropertyChanged(nameof(WorkForceLeft));
            RaisePropertyChanged(nameof(WorkForceRight));
        }

        private void UpdateDateTime()
        {
            // Takes the first repetition's timestamp as the exercise's own. If the result is still
            // MinValue, the current time is used instead.
            var firstItem = RepetitionProgresses.FirstOrDefault();
            if (firstItem != null && DateTime != firstItem.DateTime)
                DateTime = firstItem.DateTime;
            if (DateTime == DateTimeOffset.MinValue)
                DateTime = DateTimeOffset.Now;
        }
    }
}
