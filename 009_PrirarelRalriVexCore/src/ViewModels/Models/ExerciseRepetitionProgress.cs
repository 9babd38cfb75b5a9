/*
 * Tracks one exercise repetition: it collects left and right force samples up to per-side limits,
 * keeps running totals and in-zone counts, and exposes derived progress values for WPF data
 * binding. Callers feed batches through the MakeProgress overloads. The raw-data overloads trim
 * and store the raw samples, then reduce them to per-side force sequences and hand those to the
 * four-sequence overload. That overload appends to the four sample series under their binding
 * locks, updates totals and counts, and raises change notifications. It fires
 * OnCompletedRepetition when a side's sample limit is reached or exceeded.
 */
using Prism.Mvvm;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Data;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Models
{
    public class ExerciseRepetitionProgress : BindableBase
    {
        /// <summary>
        /// Per-side sample limits, set only by the two-argument constructor. The Both limit is the
        /// larger of the two and caps RawForceData: for example, limits of 300 left and 250 right
        /// let up to 300 raw samples in.
        /// </summary>
        private readonly int dataCountToBeConsideredDoneBoth;
        private readonly int dataCountToBeConsideredDoneLeft;
        private readonly int dataCountToBeConsideredDoneRight;

        private Guid id;
        private DateTimeOffset dateTime;
        private ObservableCollectionEx<RawForceDataExtended> rawForceData;

        /// <summary>
        /// Four sample series: all forces per side, and the forces that arrived as in-zone data per
        /// side. Each series has a matching running total and its own lock object below.
        /// </summary>
        private ObservableCollection<double> workForcesLeft;
        private ObservableCollection<double> workForcesRight;
        private ObservableCollection<double> workForcesInZoneLeft;
        private ObservableCollection<double> workForcesInZoneRight;

        private double workForcesInZoneLeftTotal;
        private double workForcesInZoneRightTotal;
        private double workForcesLeftTotal;
        private double workForcesRightTotal;

        /// <summary>
        /// In-zone sample counts per side, raised by MakeProgress as in-zone values are accepted;
        /// TimeInZoneLeft and TimeInZoneRight divide these by the side's limit.
        /// </summary>
        private int dataCountLeft;
        private int dataCountRight;

        /// <summary>
        /// Each lock guards one series and is registered with WPF binding in the constructor. As a
        /// result, MakeProgress appends and the binding engine's reads of that collection take the
        /// same lock.
        /// </summary>
        private readonly object lockObjectInZoneLeft = new object();
        private readonly object lockObjectInZoneRight = new object();
        private readonly object lockObjectLeft = new object();
        private readonly object lockObjectRight = new object();

        /// <summary>
        /// Gates the notifications raised from the collection-change handlers and the left and
        /// right collection setters; it starts true.
        /// </summary>
        private bool isRealTimeUpdate = true;

        /// <summary>
        /// A single-NaN placeholder shared by every instance. The series getters return it for a
        /// side whose limit is 0, so bound views show one not-available value instead of an empty
        /// series.
        /// </summary>
        private static readonly ObservableCollection<double> NACollection
            = new ObservableCollection<double>() { double.NaN };

        /// <summary>
        /// With this constructor all three limits stay 0. Every series getter then returns
        /// NACollection, stability and time-in-zone are NaN, and MakeProgress never adds raw
        /// samples because the raw room is 0 minus the current count.
        /// </summary>
        public ExerciseRepetitionProgress()
        {
            id = Guid.NewGuid();
            dateTime = DateTimeOffset.MinValue;
            rawForceData = new ObservableCollectionEx<RawForceDataExtended>();

            workForcesLeft = new ObservableCollection<double>();
            workForcesLeft.CollectionChanged += WorkForcesLeft_CollectionChanged;
            workForcesRight = new ObservableCollection<double>();
            workForcesRight.CollectionChanged += WorkForcesRight_CollectionChanged;

            workForcesInZoneLeft = new ObservableCollection<double>();
            workForcesInZoneLeft.CollectionChanged += WorkForcesInZoneLeft_CollectionChanged;
            workForcesInZoneRight = new ObservableCollection<double>();
            workForcesInZoneRight.CollectionChanged += WorkForcesInZoneRight_CollectionChanged;

            dataCountLeft = 0;
            dataCountRight = 0;
            workForcesInZoneLeftTotal = 0;
            workForcesInZoneRightTotal = 0;
            workForcesLeftTotal = 0;
            workForcesRightTotal = 0;

            // Registers each series with its lock so WPF bindings can read collections that
            // MakeProgress fills from another thread.
            BindingOperations.EnableCollectionSynchronization(workForcesLeft, lockObjectLeft);
            BindingOperations.EnableCollectionSynchronization(workForcesInZoneLeft, lockObjectInZoneLeft);
            BindingOperations.EnableCollectionSynchronization(workForcesRight, lockObjectRight);
            BindingOperations.EnableCollectionSynchronization(workForcesInZoneRight, lockObjectInZoneRight);
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the collections, handlers and
        /// synchronization are set up before the limits are stored.
        /// </summary>
        public ExerciseRepetitionProgress(int dataCountToBeConsideredDoneLeft, int dataCountToBeConsideredDoneRight)
            : this()
        {
            this.dataCountToBeConsideredDoneLeft = dataCountToBeConsideredDoneLeft;
            this.dataCountToBeConsideredDoneRight = dataCountToBeConsideredDoneRight;
            dataCountToBeConsideredDoneBoth = Math.Max(dataCountToBeConsideredDoneLeft, dataCountToBeConsideredDoneRight);
        }

        ~ExerciseRepetitionProgress()
        {
            workForcesLeft.CollectionChanged -= WorkForcesLeft_CollectionChanged;
            workForcesRight.CollectionChanged -= WorkForcesRight_CollectionChanged;
        }

        public Guid Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        public DateTimeOffset DateTime
        {
            get => dateTime;
            set => SetProperty(ref dateTime, value);
        }

        /// <summary>
        /// A repetition counts as done once either side is done, not only when both are.
        /// </summary>
        public bool IsDone => IsLeftDone || IsRightDone;
        /// <summary>
        /// Needs at least one sample and at least the limit. For a 0 limit the getter returns
        /// NACollection with Count 1, so that side always reads as done.
        /// </summary>
        public bool IsLeftDone => WorkForcesLeft.Count is int count && count > 0 && count >= dataCountToBeConsideredDoneLeft;
        public bool IsRightDone => WorkForcesRight.Count is int count && count > 0 && count >= dataCountToBeConsideredDoneRight;
        public ObservableCollectionEx<RawForceDataExtended> RawForceData
        {
            get => rawForceData;
            set => SetProperty(ref rawForceData, value);
        }

        /// <summary>
        /// Fraction of the left limit reached by in-zone samples, capped at 1. For example, 50 of
        /// 200 gives 0.25, and 250 of 200 gives 1. A 0 limit gives NaN, which passes through the
        /// cap because NaN &gt; 1 is false.
        /// </summary>
        [IgnoreDataMember]
        public double TimeInZoneLeft
        {
            get
            {
                double value = dataCountToBeConsideredDoneLeft == 0 ? double.NaN
                    : (double)dataCountLeft / dataCountToBeConsideredDoneLeft;
                return value > 1d ? 1d : value;
            }
        }

        [IgnoreDataMember]
        public double TimeInZoneRight
        {
            get
            {
                double value = dataCountToBeConsideredDoneRight == 0 ? double.NaN
                    : (double)dataCountRight / dataCountToBeConsideredDoneRight;
                return value > 1d ? 1d : value;
            }
        }

        /// <summary>
        /// Returns the shared NaN placeholder instead of the real series when the left limit is 0.
        /// As a result, counts taken from this property in MakeProgress see 1, not the real count.
        /// </summary>
        public ObservableCollection<double> WorkForcesLeft
        {
            get
            {
                if (dataCountToBeConsideredDoneLeft == 0)
                {
                    return NACollection;
                }
                return workForcesLeft;
            }
            // Replacing the whole collection recomputes the total from the new contents rather
            // than adding to the old total, then asks bindings to re-read stability.
            set => SetProperty(
                ref workForcesLeft, value,
                () =>
                {
                    WorkForcesLeftTotal = value.Sum();
                    if (isRealTimeUpdate)
                    {
                        RaisePropertyChanged(nameof(StabilityLeft));
                    }
                });
        }

        [IgnoreDataMember]
        public double WorkForcesLeftTotal
        {
            get => workForcesLeftTotal;
            private set => SetProperty(ref workForcesLeftTotal, value);
        }

        /// <summary>
        /// Excluded from serialization like the other derived values; it is recomputed from the
        /// stored series.
        /// </summary>
        [IgnoreDataMember]
        public double StabilityLeft
        {
            get
            {
                lock (lockObjectLeft)
                {
                    if (dataCountToBeConsideredDoneLeft == 0)
                    {
                        return double.NaN;
                    }
                    try
                    {
                        // Copies the series with ToList while holding the same lock MakeProgress
                        // uses to append, so the Stability extension works on a snapshot of
                        // absolute values. An InvalidOperationException from that path is logged
                        // and reported as NaN.
                        return workForcesLeft.ToList().Select(f => Math.Abs(f)).Stability();
                    }
                    catch (InvalidOperationException ex)
                    {
                        Log.Warning(ex, "StabilityLeft Get Error:");
                        return double.NaN;
                    }
                }
            }
        }

        public ObservableCollection<double> WorkForcesInZoneLeft
        {
            get
            {
                if (dataCountToBeConsideredDoneLeft == 0)
                {
                    return NACollection;
                }
                return workForcesInZoneLeft;
            }
            set => SetProperty(
                ref workForcesInZoneLeft, value,
                () =>
                {
                    WorkForcesInZoneLeftTotal = value.Sum();
                });
        }

        [IgnoreDataMember]
        public double WorkForcesInZoneLeftTotal
        {
            get => workForcesInZoneLeftTotal;
            private set => SetProperty(ref workForcesInZoneLeftTotal, value);
        }

        /// <summary>
        /// Same placeholder rule as the left series, keyed on the right limit.
        /// </summary>
        public ObservableCollection<double> WorkForcesRight
        {
            get
            {
                if (dataCountToBeConsideredDoneRight == 0)
                {
                    return NACollection;
                }
                return workForcesRight;
            }
            set => SetProperty(
                ref workForcesRight, value,
                () =>
                {
                    WorkForcesRightTotal = value.Sum();
                    if (isRealTimeUpdate)
                    {
                        RaisePropertyChanged(nameof(StabilityRight));
                    }
                });
        }

        [IgnoreDataMember]
        public double WorkForcesRightTotal
        {
            get => workForcesRightTotal;
            private set => SetProperty(ref workForcesRightTotal, value);
        }

        /// <summary>
        /// Mirrors StabilityLeft for the right series and its lock.
        /// </summary>
        [IgnoreDataMember]
        public double StabilityRight
        {
            get
            {
                lock (lockObjectRight)
                {
                    if (dataCountToBeConsideredDoneRight == 0)
                    {
                        return double.NaN;
                    }
                    try
                    {
                        return workForcesRight.ToList().Select(f => Math.Abs(f)).Stability();
                    }
                    catch (InvalidOperationException ex)
                    {
                        Log.Warning(ex, "StabilityRight Get Error:");
                        return double.NaN;
                    }
                }
            }
        }

        public ObservableCollection<double> WorkForcesInZoneRight
        {
            get
            {
                if (dataCountToBeConsideredDoneRight == 0)
                {
                    return NACollection;
                }
                return workForcesInZoneRight;
            }
            set => SetProperty(
                ref workForcesInZoneRight, value,
                () =>
                {
                    WorkForcesInZoneRightTotal = value.Sum();
                });
        }

        [IgnoreDataMember]
        public double WorkForcesInZoneRightTotal
        {
            get => workForcesInZoneRightTotal;
            private set => SetProperty(ref workForcesInZoneRightTotal, value);
        }

        /// <summary>
        /// Besides its own time-in-zone value, this setter notifies both sides' done flags and
        /// IsDone, since a bound IsDone depends on either side.
        /// </summary>
        public int DataCountLeft
        {
            get => dataCountLeft;
            set => SetProperty(
                ref dataCountLeft, value,
                () =>
                {
                    RaisePropertyChanged(nameof(TimeInZoneLeft));
                    RaisePropertyChanged(nameof(IsLeftDone));
                    RaisePropertyChanged(nameof(IsRightDone));
                    RaisePropertyChanged(nameof(IsDone));
                });
        }

        public int DataCountRight
        {
            get => dataCountRight;
            set => SetProperty(
                ref dataCountRight, value,
                () =>
                {
                    RaisePropertyChanged(nameof(TimeInZoneRight));
                    RaisePropertyChanged(nameof(IsLeftDone));
                    RaisePropertyChanged(nameof(IsRightDone));
                    RaisePropertyChanged(nameof(IsDone));
                });
        }

        [IgnoreDataMember]
        public int DataCountToBeConsideredDoneLeft => dataCountToBeConsideredDoneLeft;

        [IgnoreDataMember]
        public int DataCountToBeConsideredDoneRight => dataCountToBeConsideredDoneRight;

        /// <summary>
        /// Raised by MakeProgress with flags saying which side reached or passed its limit during
        /// that call.
        /// </summary>
        public event CompletedRepetitionHandler OnCompletedRepetition;
        public delegate void CompletedRepetitionHandler(object sender, CompletedRepetitionEventArgs e);

        /// <summary>
        /// Stores as many raw samples as still fit under the larger limit. It then splits the whole
        /// batch, not just the stored part, into left and right forces and passes them, with the
        /// in-zone sample forces, to the four-sequence overload. That overload applies the per-side
        /// caps, and its result is returned.
        /// </summary>
        public bool MakeProgress(
            IEnumerable<RawForceDataExtended> forces,
            IEnumerable<RawForceData> forcesInZone)
        {
            // Room left for raw samples. For example, with a limit of 100, 98 stored and 5 new,
            // the room is 2: the first branch fails and only the first 2 are added. With room 0 or
            // less, nothing is added.
            int rawRestCount = dataCountToBeConsideredDoneBoth - rawForceData.Count;
            int newRawCount = forces?.Count() ?? 0;
            if (forces != null && rawRestCount >= newRawCount)
            {
                // The timestamp is set only when raw samples are actually accepted, so the first
                // accepted batch fixes DateTime.
                UpdateDateTime();
                this.RawForceData.AddRange(forces);
            }
            else if (forces != null && rawRestCount > 0)
            {
                UpdateDateTime();
                this.RawForceData.AddRange(forces.Take(rawRestCount));
            }

            // A null batch yields null sequences, which the four-sequence overload skips for both
            // sides.
            IList<RawForceData> forceData = forces?.SimplifyToRawForceData();
            return MakeProgress(
                forceData?.Select(f => f.LeftForce),
                forceData?.Select(f => f.RightForce),
                forcesInZone?.Select(f => f.LeftForce),
                forcesInZone?.Select(f => f.RightForce));
        }

        /// <summary>
        /// Same raw-data handling as the overload above, but the in-zone values arrive already
        /// split into left and right sequences and are passed through unchanged.
        /// </summary>
        public bool MakeProgress(
            IEnumerable<RawForceDataExtended> forces,
            IEnumerable<double> leftForcesInZone,
            IEnumerable<double> rightForcesInZone)
        {
            int rawRestCount = dataCountToBeConsideredDoneBoth - rawForceData.Count;
            int newRawCount = forces?.Count() ?? 0;
            if (forces != null && rawRestCount >= newRawCount)
            {
                UpdateDateTime();
                this.RawForceData.AddRange(forces);
            }
            else if (forces != null && rawRestCount > 0)
            {
                UpdateDateTime();
                this.RawForceData.AddRange(forces.Take(rawRestCount));
            }

            IList<RawForceData> forceData = forces?.SimplifyToRawForceData();
            return MakeProgress(
                forceData?.Select(f => f.LeftForce),
                forceData?.Select(f => f.RightForce),
                leftForcesInZone,
                rightForcesInZone);
        }

        /// <summary>
        /// Appends each non-empty sequence to its series, taking only what fits under that side's
        /// limit, and adds the same values to the running total. It returns true if any values were
        /// appended. Only the all-forces series decide completion; in-zone values just raise counts
        /// and totals.
        /// </summary>
        public bool MakeProgress(
            IEnumerable<double> leftForces,
            IEnumerable<double> rightForces,
            IEnumerable<double> leftForcesInZone,
            IEnumerable<double> rightForcesInZone)
        {
            bool isUpdated = true;
            bool isProgressed = false;
            bool isLeftReducedNow = false;
            bool isRightReducedNow = false;

            // Example with a left limit of 100: with 95 stored and 10 new, the room is 5, so the
            // else branch takes 5, the series reaches 100, and completion is flagged.
            if (leftForces != null && leftForces.Any())
            {
                int overRestCount = dataCountToBeConsideredDoneLeft - WorkForcesLeft.Count;
                int newLeftCount = leftForces.Count();
                if (overRestCount >= newLeftCount)
                {
                    lock (lockObjectLeft)
                    {
                        WorkForcesLeft.AddRange(leftForces);
                    }
                    WorkForcesLeftTotal += leftForces.Sum();
                    isProgressed |= true;
                }
                else if (overRestCount <= 0)
                {
                    // With a 0 limit the placeholder's count gives a room of -1, so any non-empty
                    // left batch lands here.
                    isLeftReducedNow = true;
                }
                else
                {
                    var takenLeftForces = leftForces.Take(overRestCount);
                    lock (lockObjectLeft)
                    {
                        WorkForcesLeft.AddRange(takenLeftForces);
                    }
                    WorkForcesLeftTotal += takenLeftForces.Sum();
                    isProgressed |= true;
                    isLeftReducedNow = true;
                }
            }
            // The in-zone series has its own room check against the same limit. A full or
            // placeholder series skips the batch silently and flags no completion.
            if (leftForcesInZone != null && leftForcesInZone.Any())
            {
                int overRestCount = dataCountToBeConsideredDoneLeft - WorkForcesInZoneLeft.Count;
                int newLeftCount = leftForcesInZone.Count();
                if (overRestCount >= newLeftCount)
                {
                    // The count is raised before the values are appended, so TimeInZoneLeft and
                    // the done flags are notified ahead of the collection change.
                    DataCountLeft += newLeftCount;
                    lock (lockObjectInZoneLeft)
                    {
                        WorkForcesInZoneLeft.AddRange(leftForcesInZone);
                    }
                    WorkForcesInZoneLeftTotal += leftForcesInZone.Sum();
                    isProgressed |= isUpdated;
                }
                else if (overRestCount > 0)
                {
                    DataCountLeft += overRestCount;
                    var takenLeftForcesInZone = leftForcesInZone.Take(overRestCount);
                    lock (lockObjectInZoneLeft)
                    {
                        WorkForcesInZoneLeft.AddRange(takenLeftForcesInZone);
                    }
                    WorkForcesInZoneLeftTotal += takenLeftForcesInZone.Sum();
                    isProgressed |= isUpdated;
                }
            }
            // Right side, with the same three cases as the left.
            if (rightForces != null && rightForces.Any())
            {
                int overRestCount = dataCountToBeConsideredDoneRight - WorkForcesRight.Count;
                int newRightCount = rightForces.Count();
                if (overRestCount >= newRightCount)
                {
                    lock (lockObjectRight)
                    {
                        WorkForcesRight.AddRange(rightForces);
                    }
                    WorkForcesRightTotal += rightForces.Sum();
                    isProgressed |= isUpdated;
                }
                else if (overRestCount <= 0)
                {
                    isRightReducedNow = true;
                }
                else
                {
                    var takenRightForces = rightForces.Take(overRestCount);
                    lock (lockObjectRight)
                    {
                        WorkForcesRight.AddRange(takenRightForces);
                    }
                    WorkForcesRightTotal += takenRightForces.Sum();
                    isProgressed |= isUpdated;
                    isRightReducedNow = true;
                }
            }
            // Right in-zone values, handled like the left in-zone values.
            if (rightForcesInZone != null && rightForcesInZone.Any())
            {
                int overRestCount = dataCountToBeConsideredDoneRight - WorkForcesInZoneRight.Count;
                int newRightCount = rightForcesInZone.Count();
                if (overRestCount >= newRightCount)
                {
                    DataCountRight += newRightCount;
                    lock (lockObjectInZoneRight)
                    {
                        WorkForcesInZoneRight.AddRange(rightForcesInZone);
                    }
                    WorkForcesInZoneRightTotal += rightForcesInZone.Sum();
                    isProgressed |= isUpdated;
                }
                else if (overRestCount > 0)
                {
                    DataCountRight += overRestCount;
                    var takenRightForcesInZone = rightForcesInZone.Take(overRestCount);
                    lock (lockObjectInZoneRight)
                    {
                        WorkForcesInZoneRight.AddRange(takenRightForcesInZone);
                    }
                    WorkForcesInZoneRightTotal += takenRightForcesInZone.Sum();
                    isProgressed |= isUpdated;
                }
            }

            // The event goes out first, then the done properties are re-notified, so handlers run
            // before bindings refresh the flags.
            if (isLeftReducedNow || isRightReducedNow)
            {
                NotifyCompleted(isLeftReducedNow, isRightReducedNow);
                RaisePropertyChanged_IsCompleted();
            }

            return isProgressed;
        }

        /// <summary>
        /// Writes the backing field directly, so no change notification is raised for DateTime. The
        /// MinValue check keeps the first stamp for later batches.
        /// </summary>
        private void UpdateDateTime()
        {
            if (DateTime == DateTimeOffset.MinValue)
            {
                dateTime = DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Each append from MakeProgress lands here, so bindings re-read the series and its
        /// stability after every change while real-time updates are on.
        /// </summary>
        private void WorkForcesLeft_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isRealTimeUpdate)
            {
                RaisePropertyChanged(nameof(WorkForcesLeft));
                RaisePropertyChanged(nameof(StabilityLeft));
            }
        }

        private void WorkForcesRight_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isRealTimeUpdate)
            {
                RaisePropertyChanged(nameof(WorkForcesRight));
                RaisePropertyChanged(nameof(StabilityRight));
            }
        }

        private void WorkForcesInZoneLeft_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isRealTimeUpdate)
            {
                RaisePropertyChanged(nameof(WorkForcesInZoneLeft));
            }
        }

        private void WorkForcesInZoneRight_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isRealTimeUpdate)
            {
                RaisePropertyChanged(nameof(WorkForcesInZoneRight));
            }
        }

        /// <summary>
        /// Copies the event delegate to a local before invoking it, so a handler list emptied by
        /// another thread between check and call does not throw.
        /// </summary>
        private void NotifyCompleted(bool isLeftDone, bool isRightDone)
        {
            if (OnCompletedRepetition is CompletedRepetitionHandler handler)
            {
                CompletedRepetitionEventArgs args = new CompletedRepetitionEventArgs(isLeftDone, isRightDone);
                handler.Invoke(this, args);
            }
        }

        /// <summary>
        /// Notifies both sides' flags and IsDone together because completing either side can flip
        /// IsDone.
        /// </summary>
        private void RaisePropertyChanged_IsCompleted()
        {
            RaisePropertyChanged(nameof(IsLeftDone));
            RaisePropertyChanged(nameof(IsRightDone));
            RaisePropertyChanged(nameof(IsDone));
        }
    }
}
