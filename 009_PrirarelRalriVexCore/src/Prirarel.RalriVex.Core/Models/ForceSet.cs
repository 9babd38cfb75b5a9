/*
 * Pairs a left and a right Force into one observable reading, each side with its own enabled flag,
 * and adds arithmetic and comparison operators plus static helpers that zip, average and take
 * extremes of such pairs. Each side has two views: Left and Right return the stored Force's raw
 * value whatever its enabled flag, while LeftForce and RightForce return Force.Zero for a missing
 * or disabled side. Setting either side re-announces that side, its Force, Dominant and Ratio, and
 * a Force attached through LeftForce or RightForce has its own changes forwarded as Left or Right
 * changes. The list helpers chain ToForceSetList into GetAverage or GetMax, which pad the shorter
 * side, filter by enabled flags and reduce.
 */
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Prirarel.RalriVex.Core.Models
{
    public class ForceSet : DataPair, IDataPair
    {
        /// <summary>
        /// Backing Force for each side; either may be null, and every getter below falls back
        /// instead of throwing.
        /// </summary>
        private Force leftForce;
        private Force rightForce;
        /// <summary>
        /// Stored and announced only; no calculation in this class reads it.
        /// </summary>
        private long tick;

        public ForceSet() : this(0d, 0d)
        {
        }

        /// <summary>
        /// Fields are assigned directly, so no notification is raised and no Force handler is
        /// attached here; handlers are attached only by the LeftForce and RightForce setters. A
        /// missing date becomes the current UTC time.
        /// </summary>
        public ForceSet(Force leftForce, Force rightForce,
            string id = default, DateTimeOffset? date = default)
        {
            this.leftForce = leftForce;
            this.rightForce = rightForce;
            ID = id;
            Date = date ?? DateTimeOffset.UtcNow;
        }

        public ForceSet(double leftForce, double rightForce, string id = default,
            DateTimeOffset? date = default) :
            this(new Force(leftForce), new Force(rightForce), id, date)
        {
        }

        /// <summary>
        /// Goes through the double overload, so the source's raw Left and Right values are wrapped
        /// in new Force instances.
        /// </summary>
        public ForceSet(IDataPair dataPair) : this(
            dataPair.Left, dataPair.Right, dataPair.ID, dataPair.Date)
        {
        }

        /// <summary>
        /// Passes the source's backing Force fields, not its LeftForce and RightForce views, so a
        /// disabled side keeps its real value and flag.
        /// </summary>
        public ForceSet(ForceSet forceSet) : this(
            forceSet.leftForce, forceSet.rightForce,
            forceSet.ID, forceSet.Date)
        {
        }

        [Ignore]
        public Force LeftForce
        {
            // Null or disabled gives Force.Zero, so callers of this view never see a disabled
            // side's stored value.
            get => leftForce?.IsEnabled ?? false
                ? leftForce
                : Force.Zero;
            set
            {
                // Moves the change handler from the old Force to the new one before storing it, so
                // only the current Force forwards its changes as Left changes.
                if (leftForce != default)
                    leftForce.PropertyChanged -= LeftForce_PropertyChanged;

                if (value != default)
                    value.PropertyChanged += LeftForce_PropertyChanged;

                SetProperty(ref leftForce, value);
                RaisePropertyChanged(nameof(Dominant));
                RaisePropertyChanged(nameof(Ratio));
            }
        }

        [Ignore]
        public override double Left
        {
            get => leftForce?.Value ?? 0;
            set
            {
                // Creates a Force when none exists and otherwise updates it in place, so the
                // enabled flag survives a value change.
                if (leftForce == default)
                    leftForce = new Force(value);
                else
                    leftForce.Value = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(LeftForce));
                RaisePropertyChanged(nameof(Dominant));
                RaisePropertyChanged(nameof(Ratio));
            }
        }

        [Ignore]
        public Force RightForce
        {
            // Same rule as LeftForce: null or disabled gives Force.Zero.
            get => rightForce?.IsEnabled ?? false
                ? rightForce
                : Force.Zero;
            set
            {
                // Moves the handler to the new Force so only the current one forwards its changes
                // as Right changes.
                if (rightForce != default)
                    rightForce.PropertyChanged -= RightForce_PropertyChanged;

                if (value != default)
                    value.PropertyChanged += RightForce_PropertyChanged;

                SetProperty(ref rightForce, value);
                RaisePropertyChanged(nameof(Dominant));
                RaisePropertyChanged(nameof(Ratio));
            }
        }

        [Ignore]
        public override double Right
        {
            get => rightForce?.Value ?? 0;
            set
            {
                // Creates a Force only when missing, otherwise keeps the existing one and its
                // enabled flag.
                if (rightForce == default)
                    rightForce = new Force(value);
                else
                    rightForce.Value = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(RightForce));
                RaisePropertyChanged(nameof(Dominant));
                RaisePropertyChanged(nameof(Ratio));
            }
        }

        [Ignore]
        public long Tick
        {
            get => tick;
            set => SetProperty(ref tick, value);
        }

        [Ignore]
        public bool IsLeftEnabled
        {
            // A missing Force counts as enabled; the setter writes straight to the backing Force.
            get => leftForce?.IsEnabled ?? true;
            set
            {
                leftForce.IsEnabled = value;
                RaisePropertyChanged(nameof(IsLeftEnabled));
            }
        }

        [Ignore]
        public bool IsRightEnabled
        {
            get => rightForce?.IsEnabled ?? true;
            set
            {
                rightForce.IsEnabled = value;
                RaisePropertyChanged(nameof(IsRightEnabled));
            }
        }

        /// <summary>
        /// One shared instance with value 0 on both sides and ID "Zero".
        /// </summary>
        [Ignore]
        public static ForceSet Zero { get; } = new ForceSet() { ID = "Zero" };


        /// <summary>
        /// Negates the raw values and copies ID, Date and both enabled flags, so a disabled side
        /// stays disabled after negation.
        /// </summary>
        public static ForceSet operator -(ForceSet forceSet)
        {
            var dFSet = new ForceSet(-forceSet.Left, -forceSet.Right,
                forceSet.ID, forceSet.Date)
            {
                IsLeftEnabled = forceSet.IsLeftEnabled,
                IsRightEnabled = forceSet.IsRightEnabled
            };
            return dFSet;
        }

        /// <summary>
        /// Compares only the raw Left and Right values; ID, Date and enabled flags are ignored, and
        /// two nulls are equal.
        /// </summary>
        public static bool operator ==(ForceSet forceSet1, ForceSet forceSet2)
        {
            if (forceSet1 is null && forceSet2 is null)
                return true;

            if (forceSet1 is null || forceSet2 is null)
                return false;

            return forceSet1.Left == forceSet2.Left
                && forceSet1.Right == forceSet2.Right;
        }

        public static bool operator !=(ForceSet forceSet1, ForceSet forceSet2)
        {
            if (forceSet1 is null && forceSet2 is null)
                return false;

            if (forceSet1 is null || forceSet2 is null)
                return true;

            return forceSet1.Left != forceSet2.Left
                || forceSet1.Right != forceSet2.Right;
        }

        /// <summary>
        /// Each ordering operator needs both sides to satisfy the comparison, so (1, 5) against (2,
        /// 3) is neither less nor greater.
        /// </summary>
        public static bool operator <(ForceSet forceSet1, ForceSet forceSet2)
        {
            return forceSet1.Left < forceSet2.Left
                && forceSet1.Right < forceSet2.Right;
        }

        public static bool operator >(ForceSet forceSet1, ForceSet forceSet2)
        {
            return forceSet1.Left > forceSet2.Left
                && forceSet1.Right > forceSet2.Right;
        }

        public static bool operator <=(ForceSet forceSet1, ForceSet forceSet2)
        {
            return forceSet1.Left <= forceSet2.Left
                && forceSet1.Right <= forceSet2.Right;
        }

        public static bool operator >=(ForceSet forceSet1, ForceSet forceSet2)
        {
            return forceSet1.Left >= forceSet2.Left
                && forceSet1.Right >= forceSet2.Right;
        }

        /// <summary>
        /// The result carries no ID and gets the current time as its Date.
        /// </summary>
        public static ForceSet operator +(ForceSet forceSet1, ForceSet forceSet2)
        {
            return new ForceSet(
                forceSet1.Left + forceSet2.Left,
                forceSet1.Right + forceSet2.Right);
        }

        public static ForceSet operator -(ForceSet forceSet1, ForceSet forceSet2)
        {
            return new ForceSet(
                forceSet1.Left - forceSet2.Left,
                forceSet1.Right - forceSet2.Right);
        }

        /// <summary>
        /// Unlike + and -, divides the LeftForce and RightForce views, so a disabled side is
        /// divided from Force.Zero rather than its stored value.
        /// </summary>
        public static ForceSet operator /(ForceSet forceSet, double number)
        {
            return new ForceSet(
                forceSet.LeftForce.Value / number,
                forceSet.RightForce.Value / number);
        }

        /// <summary>
        /// Zips two Force sequences into pairs and pads the shorter side with a new disabled Force;
        /// for example 3 left and 1 right give 3 pairs, the last two with IsRightEnabled false.
        /// Returns null when both are null or empty.
        /// </summary>
        public static List<ForceSet> ToForceSetList(
            IEnumerable<Force> left,
            IEnumerable<Force> right)
        {
            var leftCount = left != default ? left.Count() : 0;
            var rightCount = right != default ? right.Count() : 0;
            var maxCount = Math.Max(leftCount, rightCount);

            if (maxCount == 0)
                return default;

            var list = new List<ForceSet>(maxCount);

            // Reuses an incoming array instead of copying it; a null side stays null, which is
            // safe because its count of 0 keeps every loop from indexing it.
            var leftArray = left is Force[] leftArr ? leftArr :
                left != default ? left.ToArray() : default;
            var rightArray = right is Force[] rightArr ? rightArr :
                right != default ? right.ToArray() : default;

            if (leftCount < rightCount)
            {
                var i = 0;
                for (; i < leftCount; i++)
                    list.Add(new ForceSet(
                        leftArray[i],
                        rightArray[i]));
                for (; i < rightCount; i++)
                    list.Add(new ForceSet(new Force(),
                        rightArray[i])
                    { IsLeftEnabled = false });
            }
            else
            {
                var i = 0;
                for (; i < rightCount; i++)
                    list.Add(new ForceSet(
                        leftArray[i],
                        rightArray[i]));
                for (; i < leftCount; i++)
                    list.Add(new ForceSet(
                        leftArray[i],
                        new Force())
                    { IsRightEnabled = false });
            }

            return list;
        }

        /// <summary>
        /// Counts the whole collection, so every element takes part in the average.
        /// </summary>
        public static ForceSet GetAverage(IEnumerable<ForceSet> collection,
            bool disregardIsEnabled = false)
        {
            var count = collection != default ? collection.Count() : 0;
            return GetAverage(collection, count, disregardIsEnabled);
        }

        public static ForceSet GetAverage(
            IEnumerable<Force> left,
            IEnumerable<Force> right,
            int? count = default,
            bool disregardIsEnabled = false)
        {
            var list = ToForceSetList(left, right);

            // When no count is given the full zipped length is used; if the zip returned null, the
            // count becomes 0 and the inner overload returns null.
            return GetAverage(
                list, count ?? list?.Count ?? 0,
                disregardIsEnabled);
        }

        /// <summary>
        /// Averages the first count pairs, each side over only its enabled entries unless
        /// disregardIsEnabled is set. Returns null for a null or empty collection, a count of 0 or
        /// less, or a count above the collection size.
        /// </summary>
        public static ForceSet GetAverage(IEnumerable<ForceSet> collection,
            int count, bool disregardIsEnabled = false)
        {
            if (collection == null || !collection.Any())
            {
                Serilog.Log.Warning($"GetAverage: collection is null");
                return default;
            }

            if (count <= 0)
            {
                Serilog.Log.Debug($"GetAverage: Count [{count}]" +
                    $" cannot be less than or equal to 0.");
                return default;
            }

            var cCount = collection != null ? collection.Count() : 0;

            IEnumerable<ForceSet> selectedCollection = null;

            if (count <= cCount)
            {
                selectedCollection = collection.Take(count);
            }
            else
            {
                Serilog.Log.Warning($"Count [{count}] exceeds collections' count [{cCount}]");
                return default;
            }

            var leftIsEnabledCount = 0;
            var leftForcesSum = 0.0;

            var rightIsEnabledCount = 0;
            var rightForcesSum = 0.0;

            // Non-short-circuit | still gives "enabled or forced"; for example left values 10, 20,
            // 30 with the middle one disabled average to (10 + 30) / 2 = 20.
            foreach (var forceSet in selectedCollection)
            {
                if (forceSet.IsLeftEnabled | disregardIsEnabled)
                {
                    leftIsEnabledCount++;
                    leftForcesSum += forceSet.Left;
                }
                if (forceSet.IsRightEnabled | disregardIsEnabled)
                {
                    rightIsEnabledCount++;
                    rightForcesSum += forceSet.Right;
                }
            }

            // A side with no enabled entries averages to NaN instead of dividing by zero.
            var leftForcesAvg = leftIsEnabledCount <= 0 ? double.NaN :
                leftForcesSum / leftIsEnabledCount;
            var rightForcesAvg = rightIsEnabledCount <= 0 ? double.NaN :
                rightForcesSum / rightIsEnabledCount;

            // The result has no ID and the current time as its Date.
            return new ForceSet(leftForcesAvg, rightForcesAvg);
        }

        public static ForceSet GetMax(
            IEnumerable<Force> left,
            IEnumerable<Force> right,
            bool isRevert = false,
            bool disregardIsEnabled = false)
        {
            var list = ToForceSetList(left, right);

            return GetMax(list, isRevert, disregardIsEnabled);
        }

        /// <summary>
        /// Scans from a zero-valued pair, treating each disabled side as 0 unless
        /// disregardIsEnabled is set. Normal mode raises each side to the largest value seen;
        /// isRevert lowers each side to the smallest value seen and negates the result.
        /// </summary>
        public static ForceSet GetMax(IEnumerable<ForceSet> collection,
            bool isRevert = false, bool disregardIsEnabled = false)
        {
            if (collection == null || !collection.Any())
                return default;

            var maxForceSet = new ForceSet();

            foreach (var forceSet in collection)
            {
                var left = forceSet.IsLeftEnabled | disregardIsEnabled ?
                    forceSet.LeftForce.Value : 0;
                var right = forceSet.IsRightEnabled | disregardIsEnabled ?
                    forceSet.RightForce.Value : 0;

                if (!isRevert)
                {
                    if (maxForceSet.LeftForce.Value < left)
                        maxForceSet.LeftForce.Value = left;

                    if (maxForceSet.RightForce.Value < right)
                        maxForceSet.RightForce.Value = right;
                }
                else
                {
                    if (maxForceSet.LeftForce.Value > left)
                        maxForceSet.LeftForce.Value = left;

                    if (maxForceSet.RightForce.Value > right)
                        maxForceSet.RightForce.Value = right;
                }
            }
            return isRevert ? -maxForceSet : maxForceSet;
        }

        /// <summary>
        /// Lists only enabled sides, for example "[ForceSet a]: L 10 N, R 12 N", and prints N/A
        /// when both are disabled.
        /// </summary>
        public override string ToString()
        {
            var compList = new List<string>();

            if (IsLeftEnabled)
                compList.Add($"L {Left} N");

            if (IsRightEnabled)
                compList.Add($"R {Right} N");

            return $"[ForceSet {ID}]: " +
                (compList.Any() ? string.Join(", ", compList) : "N/A");
        }

        /// <summary>
        /// Defers to the base type, so Equals does not follow the value comparison used by ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Forwards any change on the attached left Force as a Left change.
        /// </summary>
        private void LeftForce_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Left));
        }

        private void RightForce_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Right));
        }
    }
}
