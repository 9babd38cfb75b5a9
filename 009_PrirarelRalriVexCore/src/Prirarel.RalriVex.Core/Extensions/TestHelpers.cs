/*
 * Static extension helpers that compute impulse and rate of force development from sampled force
 * traces, and find where movement starts before each repetition peak. Impulse splits the absolute
 * trace into runs at or above a fixed or peak-relative threshold, then sums each run's samples
 * times the sampling period. RFD picks one paddle channel between two repetition ticks, finds the
 * largest-magnitude sample, walks back to the start of movement, and divides the largest force in
 * the following window by that window's length in seconds. The start-of-movement overloads run the
 * same backward search once per repetition and channel, and return sample indexes. The input
 * checks return NaN, null or false, some after logging a Serilog error.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    /// <summary>
    /// Holds no state: every member is static and works only on its arguments, so calls can be made
    /// in any order.
    /// </summary>
    public static class TestHelpers
    {
        /// <summary>
        /// Calculate Impulse for <paramref name="forceTrace"/> in [N⋅s] unit.
        /// </summary>
        /// <param name="forceTrace"></param>
        /// <param name="threshold"></param>
        /// <param name="isFixedThreshold"></param>
        /// <param name="frequency"></param>
        /// <remarks>The force value in <paramref name="forceTrace"/> should be in [N] unit.</remarks>
        /// <returns>Impulse in [N⋅s] unit, otherwise Double.NaN</returns>
        public static double CalculateImpulse(
            this IEnumerable<double> forceTrace,
            double threshold,
            bool isFixedThreshold,
            int frequency = 50)
        {
            // Each split's Impulse is the sum of its samples times 1/frequency, each product
            // rounded to four decimals, and the total is rounded again. Example at 50 Hz, fixed
            // threshold 30 N, trace [10, 40, 50, 20, 60]: the splits [40, 50] and [60] give 0.8 +
            // 1.0 and 1.2, so 3.0 N⋅s.
            var splitData = GetImpulseData(forceTrace, threshold, isFixedThreshold, frequency);

            // Null means a parameter check failed; an empty list means no sample reached a fixed
            // threshold. With a relative threshold the peak sample itself always qualifies, so the
            // list is never empty.
            if (splitData == null || !splitData.Any())
            {
                Log.Error($"Unable to CalculateImpulse, because impulse is not detected.");
                return double.NaN;
            }

            return Math.Round(splitData.Sum(d => d.Impulse), 4);
        }

        /// <summary>
        /// Returns the position of the first greatest element, or -1 for an empty sequence. The
        /// maxIndex == -1 test makes the first element the starting candidate, so the default(T)
        /// start value cannot win, and later ties do not replace it because the comparison is
        /// strict.
        /// </summary>
        private static int MaxIndex<T>(this IEnumerable<T> sequence)
            where T : IComparable<T>
        {
            var maxIndex = -1;
            var maxValue = default(T);

            var i = 0;
            foreach (var item in sequence)
            {
                if (item.CompareTo(maxValue) > 0 || maxIndex == -1)
                {
                    maxIndex = i;
                    maxValue = item;
                }
                i++;
            }
            return maxIndex;
        }

        /// <summary>
        /// Splits the absolute trace into contiguous runs of samples at or above the threshold.
        /// Each run is a SplitData with its start index and, when a lower sample closes it, its end
        /// index. Returns null when the trace is empty or a parameter is out of range.
        /// </summary>
        private static IReadOnlyList<SplitData> GetImpulseData(
            this IEnumerable<double> forceTrace,
            double threshold,
            bool isFixedThreshold,
            int frequency = 50)
        {
            if (forceTrace == null || !forceTrace.Any())
            {
                Log.Error($"Unable to GetImpulseData, because list is empty");
                return null;
            }

            // A fixed threshold is a force in newtons and must lie in 25–600. Otherwise the
            // threshold is a fraction of the trace's absolute peak and must lie in 0.05–0.95.
            if (isFixedThreshold)
            {
                if (threshold < 25 || threshold > 600)
                {
                    Log.Error($"Unable to {nameof(GetImpulseData)}, because threshold [{threshold} N]" +
                        $" value is invalid. It should be between 25 ~ 600 N.");
                    return null;
                }
            }
            else
            {
                if (threshold < 0.05 || threshold > 0.95)
                {
                    Log.Error($"Unable to {nameof(GetImpulseData)}, because threshold [{threshold * 100} %]" +
                        $" value is invalid. It should be between 5 ~ 95 %.");
                    return null;
                }
            }

            // Frequency 0 is rejected here, so the 1/frequency step in ConvertForceTraceToImpulse
            // is reached from this path only with 1–200 Hz.
            if (frequency <= 0 || frequency > 200)
            {
                Log.Error($"Unable to {nameof(GetImpulseData)}, because sampling data rate frequency [{frequency} Hz] value is invalid.");
                return null;
            }

            // convert to abosolute values
            var trace = forceTrace.Select(f => Math.Abs(f)).ToList();
            // Negative readings count by magnitude, so pushes and pulls are split by force size
            // alone.
            var fixedThreshold = threshold;

            // if not fixed threshold, convert to force value if needed.
            if (!isFixedThreshold)
            {
                // With a relative threshold the cut-off is a share of the absolute peak: threshold
                // 0.1 and peak 800 N give 80 N. An all-zero trace gives a cut-off of 0, so every
                // sample qualifies and the whole trace becomes one run.
                var maxIndex = trace.MaxIndex();
                var peak = trace[maxIndex];
                fixedThreshold = threshold * peak;
            }

            var splits = new List<SplitData>();
            // current is the run being built. Its Frequency is set here so its Impulse converts
            // with the caller's sampling rate rather than the constructor's 50 Hz.
            var current = new SplitData { Frequency = frequency };

            for (var i = 0; i < trace.Count; i++)
            {
                var value = trace[i];

                // The comparison is >=, so a sample exactly on the cut-off belongs to a run.
                if (value >= fixedThreshold)
                {
                    // StartIndex stays -1 until the first qualifying sample of a run, which fixes
                    // where that run begins.
                    if (current.StartIndex < 0)
                    {
                        current.StartIndex = i;
                        current.Data?.Clear();
                    }

                    current.Data.Add(value);
                }
                else
                {
                    // handle for only start index found but there is no data added after.
                    if (current.StartIndex >= 0 && current.EndIndex < 0)
                    {
                        // The run ends at the previous sample, the last one that qualified. A
                        // fresh SplitData is then started so that later runs do not share this
                        // Data list.
                        current.EndIndex = i - 1;
                        splits.Add(current);
                        current = new SplitData { Frequency = frequency };
                    }
                }
            }

            // For last impulse
            if (current?.Data?.Any() == true && !splits.Contains(current))
            {
                // A run still open when the trace ends is added with its EndIndex left at -1.
                splits.Add(current);
            }

            // AsReadOnly wraps the list, so callers cannot add or remove splits.
            return splits.AsReadOnly();
        }

        /// <summary>
        /// Multiplies each force sample by the sampling period 1/frequency and rounds to four
        /// decimals; at 50 Hz, 125 N becomes 2.5 N⋅s. The result is a lazy Select over the input,
        /// so it is evaluated only when enumerated, which SplitData.ImpulseData does at once with
        /// ToList.
        /// </summary>
        private static IEnumerable<double> ConvertForceTraceToImpulse(
            IEnumerable<double> forceTrace,
            int frequency = 50)
        {
            if (forceTrace == null || !forceTrace.Any())
            {
                Log.Error($"Unable to ConvertForceTraceToImpulse, because force trace is empty.");
                return null;
            }

            if (frequency < 0 || frequency > 200)
            {
                Log.Error($"Unable to {nameof(ConvertForceTraceToImpulse)}, because of invalid sampling rate frequency [{frequency}].");
                return null;
            }

            // Period in seconds: 50 Hz gives 0.02 s.
            var timespan = 1.0 / frequency;
            var impulse = forceTrace.Select(f => Math.Round(f * timespan, 4));
            return impulse;
        }

        /// <summary>
        /// Returns the index of the first sample with the largest magnitude, or -1 for an empty
        /// sequence. Starting from double.MinValue means any finite magnitude exceeds it, so the
        /// first such sample takes the lead. Callers read the signed sample at the returned index,
        /// so the sign of the peak is kept.
        /// </summary>
        private static int MaxAbsoluteIndex(this IEnumerable<double> sequence)
        {
            var maxIndex = -1;
            var maxValue = double.MinValue;

            var i = 0;
            foreach (var item in sequence)
            {
                if (Math.Abs(item) > maxValue)
                {
                    maxIndex = i;
                    maxValue = Math.Abs(item);
                }
                i++;
            }
            return maxIndex;
        }

        #region RFD, IMTP, SJ, CMJ

        /// <summary>
        /// Takes the samples between the previous repetition's tick and this repetition's tick,
        /// picks the one of four channels named by paddleSide, and hands that series to the double
        /// overload.
        /// </summary>
        public static double CalculateRFD(
            this IEnumerable<RawForceDataExtended> forceTrace,
            PaddleSide paddleSide,
            IEnumerable<Force> reps,
            int repIndex,
            int frequency = 50,
            int timespan = 200)
        {
            if (forceTrace == null || !forceTrace.Any())
            {
                return double.NaN;
            }

            Log.Debug("{CalculateRFD}({forceTrace},{paddleSide},{reps},{repIndex},{frequency},{timespan})", "CalculateRFD", forceTrace?.Count(), paddleSide, reps?.Count(), repIndex, frequency, timespan);

            var repList = reps?.ToList();

            // Without repetitions there is no end tick to cut the trace at.
            if ((repList?.Count ?? 0) <= 0)
            {
                return double.NaN;
            }

            // ElementAtOrDefault gives null for an index outside the list, and the ?? 0 turns that
            // missing repetition into tick 0, which is then treated as not found.
            var endTick = repList.ElementAtOrDefault(repIndex)?.Ticks ?? 0;

            if (endTick == 0)
            {
                return double.NaN;
            }

            // For repIndex 0 the index -1 finds nothing, so startTick is 0 and GetRange is called
            // with the end tick alone.
            var startTick = repList.ElementAtOrDefault(repIndex - 1)?.Ticks ?? 0;
            var trace = startTick == 0
                ? forceTrace.GetRange(endTick, l => l.Ticks)
                : forceTrace.GetRange(startTick, endTick, l => l.Ticks);
            IEnumerable<double> dataTrace = null;

            // Only the four single channels produce data. The combined InnerLeft | InnerRight
            // value, or any other value, leaves dataTrace null, and the double overload then
            // returns NaN.
            switch (paddleSide)
            {
                case PaddleSide.InnerLeft:
                    dataTrace = trace?.Select(f => f.InnerLeftForce);
                    break;

                case PaddleSide.InnerRight:
                    dataTrace = trace?.Select(f => f.InnerRightForce);
                    break;

                case PaddleSide.OuterLeft:
                    dataTrace = trace?.Select(f => f.OuterLeftForce);
                    break;

                case PaddleSide.OuterRight:
                    dataTrace = trace?.Select(f => f.OuterRightForce);
                    break;

                case PaddleSide.InnerLeft | PaddleSide.InnerRight:
                    break;
            }

            return CalculateRFD(dataTrace, frequency, timespan);
        }

        /// <summary>
        /// Same windowing as the extended overload. This record has only a left and a right force,
        /// so the inner and outer sides of the same hand read the same channel.
        /// </summary>
        public static double CalculateRFD(
            this IEnumerable<RawForceData> forceTrace,
            PaddleSide paddleSide,
            IEnumerable<Force> reps,
            int repIndex,
            int frequency = 50,
            int timespan = 200)
        {
            if (forceTrace == null || !forceTrace.Any())
            {
                return double.NaN;
            }

            Log.Debug("{CalculateRFD}({forceTrace},{paddleSide},{reps},{repIndex},{frequency},{timespan})", "CalculateRFD", forceTrace?.Count(), paddleSide, reps?.Count(), repIndex, frequency, timespan);

            var repList = reps?.ToList();

            if ((repList?.Count ?? 0) <= 0)
            {
                return double.NaN;
            }

            var endTick = repList.ElementAtOrDefault(repIndex)?.Ticks ?? 0;

            if (endTick == 0)
            {
                return double.NaN;
            }

            var startTick = repList.ElementAtOrDefault(repIndex - 1)?.Ticks ?? 0;
            var trace = startTick == 0
                      ? forceTrace.GetRange(endTick, l => l.Ticks)
                      : forceTrace.GetRange(startTick, endTick, l => l.Ticks);
            IEnumerable<double> dataTrace = null;

            switch (paddleSide)
            {
                case PaddleSide.InnerLeft:
                case PaddleSide.OuterLeft:
                    dataTrace = trace.Select(f => f.LeftForce);
                    break;

                case PaddleSide.InnerRight:
                case PaddleSide.OuterRight:
                    dataTrace = trace.Select(f => f.RightForce);
                    break;

                case PaddleSide.InnerLeft | PaddleSide.InnerRight:
                    break;
            }

            return CalculateRFD(dataTrace, frequency, timespan);
        }

        /// <summary>
        /// Calculate <c>Rate Of Force Development</c> for <paramref name="forceTrace"/> by RFD Method 4 in [N/s] unit.
        /// </summary>
        /// <param name="forceTrace"></param>
        /// <param name="frequency">Sampling rate frequency</param>
        /// <param name="timespan">Time span in [ms]</param>
        /// <returns>Rate Of Force Development in [N/s] unit, otherwise Double.NaN</returns>
        public static double CalculateRFD(
            this IEnumerable<double> forceTrace,
            int frequency = 50,
            int timespan = 200)
        {
            // NaN is the result for every early exit and for any exception raised in the window
            // calculation.
            var result = double.NaN;

            Log.Debug("{CalculateRFD}({forceTrace},{frequency},{timespan})", "CalculateRFD", forceTrace?.Count(), frequency, timespan);

            var trace = forceTrace?.ToList();

            if (trace == null || !trace.Any())
            {
                return result;
            }

            // The peak is the sample with the greatest magnitude, kept with its sign, so a trace
            // recorded as negative forces still finds its peak.
            var peakIndex = trace.MaxAbsoluteIndex();

            if (peakIndex < 0)
            {
                return result;
            }

            var peak = trace[peakIndex];
            // index is where the backward search from the half-peak point found the force rise
            // flattening out. The RFD window starts there.
            var hasStartMovement = FindStartOfMovementIndex(trace, peak, frequency, out var index);

            if (!hasStartMovement)
            {
                return result;
            }

            // Converts the window from milliseconds to samples: 200 ms at 50 Hz is round(10000 /
            // 1000.0) = 10 samples.
            var numberOfTimeInterval = (int)Math.Round(timespan * frequency / 1000.0);

            try
            {
                result = CalculateTimeIntervalRFD(trace, index, numberOfTimeInterval, frequency);
            }
            catch (DivideByZeroException exp)
            {
                Log.Error(exp, "{CalculateRFD} Error:", "CalculateRFD");
            }
            catch (Exception exp)
            {
                Log.Error(exp, "{CalculateRFD} Error:", "CalculateRFD");
            }

            return result;
        }

        /// <summary>
        /// For each repetition of each side, finds the trace position that matches the repetition
        /// tick and takes every sample before it. It then runs the start-of-movement search with
        /// the force at that position as the peak. Found positions are collected per side in
        /// repetition order, and a repetition whose tick lookup or search fails is skipped. Each
        /// out list stays null when nothing was found, and the return value is true when at least
        /// one side has a result.
        /// </summary>
        public static bool GetAllStartOfMovementTicks(
            this IEnumerable<RawForceData> forceTrace,
            IEnumerable<Force> leftReps,
            IEnumerable<Force> rightReps,
            int frequency,
            out IReadOnlyCollection<int> leftStartIndexes,
            out IReadOnlyCollection<int> rightStartIndexes)
        {
            leftStartIndexes = null;
            rightStartIndexes = null;

            var returnValue = false;
            // trace is a list built for Take. The peak lookups and tick searches read forceTrace
            // itself.
            var trace = forceTrace?.ToList();

            if (trace == null || !trace.Any())
            {
                return returnValue;
            }

            List<int> tmp;

            tmp = new List<int>();

            for (var i = 0; i < leftReps.Count(); i++)
            {
                var dto = leftReps.ElementAtOrDefault(i);

                var start = 0L;
                var end = dto.Ticks;
                int startM = 0, endM;

                // first element
                if (i == 0)
                {
                    // The first repetition is located by its end tick alone. Later repetitions
                    // also pass the previous repetition's tick as the start bound.
                    if (!forceTrace.GetEndIndex(end, f => f.Ticks, out endM))
                    {
                        continue;
                    }
                }
                else
                {
                    start = leftReps.ElementAtOrDefault(i - 1).Ticks;

                    if (!forceTrace.GetStartEndIndex(start, end, f => f.Ticks, out startM, out endM))
                    {
                        continue;
                    }
                }

                // The sample at the repetition's end position supplies the peak. A position past
                // the trace gives null and so a peak of 0, which the search cannot match, so that
                // repetition is skipped.
                var peak = forceTrace.ElementAtOrDefault(endM)?.LeftForce ?? 0;
                // Take(endM) keeps samples 0 to endM - 1 of the whole trace. index2 is therefore
                // already an index into the full trace, not into the repetition's window.
                var subTrace = trace.Take(endM).Select(f => f.LeftForce).ToList();
                var found = subTrace.FindStartOfMovementIndex(peak, frequency, out var index2);

                if (found)
                {
                    tmp.Add(index2);
                }
            }

            // The out list is set only when at least one start was found.
            if (tmp.Any())
            {
                leftStartIndexes = tmp.AsReadOnly();
                returnValue = true;
            }

            // A new list is needed because AsReadOnly wraps the left list rather than copying it,
            // so right-side additions would otherwise change the left result.
            tmp = new List<int>();

            for (var i = 0; i < rightReps.Count(); i++)
            {
                var dto = rightReps.ElementAtOrDefault(i);

                var start = 0L;
                var end = dto.Ticks;
                int startM = 0, endM;

                // first element
                if (i == 0)
                {
                    if (!forceTrace.GetEndIndex(end, f => f.Ticks, out endM))
                    {
                        continue;
                    }
                }
                else
                {
                    start = rightReps.ElementAtOrDefault(i - 1).Ticks;

                    if (!forceTrace.GetStartEndIndex(start, end, f => f.Ticks, out startM, out endM))
                    {
                        continue;
                    }
                }

                // Same steps as the left side, reading RightForce.
                var peak = forceTrace.ElementAtOrDefault(endM)?.RightForce ?? 0;
                var subTrace = trace.Take(endM).Select(f => f.RightForce).ToList();
                var found = subTrace.FindStartOfMovementIndex(peak, frequency, out var index2);

                if (found)
                {
                    tmp.Add(index2);
                }
            }

            if (tmp.Any())
            {
                rightStartIndexes = tmp.AsReadOnly();
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the same per-repetition search as the RawForceData overload on four channels. Inner
        /// channels take the peak from the sample at the repetition's end position, while outer
        /// channels use the repetition's own Value as the peak. Each channel gets its own new list,
        /// for the same reason as in the two-channel overload.
        /// </summary>
        public static bool GetAllStartOfMovementTicks(
            this IEnumerable<RawForceDataExtended> forceTrace,
            IEnumerable<Force> innerLeftReps,
            IEnumerable<Force> innerRightReps,
            IEnumerable<Force> outerLeftReps,
            IEnumerable<Force> outerRightReps,
            int frequency,
            out IReadOnlyCollection<int> innerLeftStartIndexes,
            out IReadOnlyCollection<int> innerRightStartIndexes,
            out IReadOnlyCollection<int> outerLeftStartIndexes,
            out IReadOnlyCollection<int> outerRightStartIndexes)
        {
            innerLeftStartIndexes = null;
            innerRightStartIndexes = null;
            outerLeftStartIndexes = null;
            outerRightStartIndexes = null;

            var returnValue = false;
            var trace = forceTrace?.ToList();

            if (trace == null || !trace.Any())
            {
                return returnValue;
            }

            List<int> tmp;

            tmp = new List<int>();

            for (var i = 0; i < innerLeftReps.Count(); i++)
            {
                var dto = innerLeftReps.ElementAtOrDefault(i);

                var start = 0L;
                var end = dto.Ticks;
                int startM = 0, endM;

                // first element
                if (i == 0)
                {
                    if (!forceTrace.GetEndIndex(end, f => f.Ticks, out endM))
                    {
                        continue;
                    }
                }
                else
                {
                    start = innerLeftReps.ElementAtOrDefault(i - 1).Ticks;

                    if (!forceTrace.GetStartEndIndex(start, end, f => f.Ticks, out startM, out endM))
                    {
                        continue;
                    }
                }

                var peak = forceTrace.ElementAtOrDefault(endM)?.InnerLeftForce ?? 0;
                var subTrace = trace.Take(endM).Select(f => f.InnerLeftForce).ToList();
                var found = subTrace.FindStartOfMovementIndex(peak, frequency, out var index2);

                if (found)
                {
                    tmp.Add(index2);
                }
            }

            if (tmp.Any())
            {
                innerLeftStartIndexes = tmp.AsReadOnly();
                returnValue = true;
            }

            tmp = new List<int>();

            for (var i = 0; i < innerRightReps.Count(); i++)
            {
                var dto = innerRightReps.ElementAtOrDefault(i);

                var start = 0L;
                var end = dto.Ticks;
                int startM = 0, endM;

                // first element
                if (i == 0)
                {
                    if (!forceTrace.GetEndIndex(end, f => f.Ticks, out endM))
                    {
                        continue;
                    }
                }
                else
                {
                    start = innerRightReps.ElementAtOrDefault(i - 1).Ticks;

                    if (!forceTrace.GetStartEndIndex(start, end, f => f.Ticks, out startM, out endM))
                    {
                        continue;
                    }
                }

                var peak = forceTrace.ElementAtOrDefault(endM)?.InnerRightForce ?? 0;
                var subTrace = trace.Take(endM).Select(f => f.InnerRightForce).ToList();
                var found = subTrace.FindStartOfMovementIndex(peak, frequency, out var index2);

                if (found)
                {
                    tmp.Add(index2);
                }
            }

            if (tmp.Any())
            {
                innerRightStartIndexes = tmp.AsReadOnly();
                returnValue = true;
            }

            tmp = new List<int>();

            for (var i = 0; i < outerLeftReps.Count(); i++)
            {
                var dto = outerLeftReps.ElementAtOrDefault(i);

                var start = 0L;
                var end = dto.Ticks;
                int startM = 0, endM;

                // first element
                if (i == 0)
                {
                    if (!forceTrace.GetEndIndex(end, f => f.Ticks, out endM))
                    {
                        continue;
                    }
                }
                else
                {
                    start = outerLeftReps.ElementAtOrDefault(i - 1).Ticks;

                    if (!forceTrace.GetStartEndIndex(start, end, f => f.Ticks, out startM, out endM))
                    {
                        continue;
                    }
                }

                // The peak here is dto.Value rather than the outer force sample at endM.
                var subTrace = trace.Take(endM).Select(f => f.OuterLeftForce).ToList();
                var found = subTrace.FindStartOfMovementIndex(dto.Value, frequency, out var index2);

                if (found)
                {
                    tmp.Add(index2);
                }
            }

            if (tmp.Any())
            {
                outerLeftStartIndexes = tmp.AsReadOnly();
                returnValue = true;
            }

            tmp = new List<int>();

            for (var i = 0; i < outerRightReps.Count(); i++)
            {
                var dto = outerRightReps.ElementAtOrDefault(i);

                var start = 0L;
                var end = dto.Ticks;
                int startM = 0, endM;

                // first element
                if (i == 0)
                {
                    if (!forceTrace.GetEndIndex(end, f => f.Ticks, out endM))
                    {
                        continue;
                    }
                }
                else
                {
                    start = outerRightReps.ElementAtOrDefault(i - 1).Ticks;

                    if (!forceTrace.GetStartEndIndex(start, end, f => f.Ticks, out startM, out endM))
                    {
                        continue;
                    }
                }

                var subTrace = trace.Take(endM).Select(f => f.OuterRightForce).ToList();
                var found = subTrace.FindStartOfMovementIndex(dto.Value, frequency, out var index2);

                if (found)
                {
                    tmp.Add(index2);
                }
            }

            if (tmp.Any())
            {
                outerRightStartIndexes = tmp.AsReadOnly();
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Starts at the last sample whose magnitude is below half the peak. There it compares the
        /// mean of count samples (R1) with the mean of the count samples just before (R2), then
        /// walks back until this rise drops below a tenth of its value at the start. Example at 20
        /// Hz (count 1), trace [0, 0, 1, 2, 10, 40, 100], peak 100: the start is index 5 with rise
        /// 40 - 10 = 30, so the limit is 3. Index 4 gives 8, and index 3 gives 2 - 1 = 1 &lt; 3, so
        /// index is 3. Returns false when no sample is below half the peak, or when index 0 is
        /// reached without a match.
        /// </summary>
        private static bool FindStartOfMovementIndex(
            this List<double> forceTrace,
            double peak,
            double frequency,
            out int index)
        {
            var returnValue = false;
            index = -1;

            if (forceTrace == null || !forceTrace.Any())
            {
                return returnValue;
            }

            // Math.Abs keeps the cut-off positive for negative peaks. A peak of 0 gives a cut-off
            // of 0, FindFirstIndexBelowThreshold returns -1, and the loop never runs.
            var half = Math.Abs(peak / 2);
            var subIndex = FindFirstIndexBelowThreshold(forceTrace, half);

            // 50 ms of data. We assume that reading will be taken at 50+ HZ.
            var count = (int)Math.Round(frequency * 0.05);
            // count is 50 ms worth of samples: 100 Hz gives 5. Below 10 Hz it rounds to 0,
            // CalculateAverage returns NaN, every comparison fails and the search returns false.
            // R2 starts count samples earlier and is clamped to index 0 near the start of the
            // trace.
            var R1 = forceTrace.CalculateAverage(subIndex, count);
            var R2 = forceTrace.CalculateAverage(subIndex - count, count);
            // The threshold is fixed from the starting rise. Its sign decides which comparison
            // ends the search, so falling traces are handled by the else branch.
            var thresholdDiff = (R1 - R2) * 0.1;

            // The first pass repeats the starting point and cannot match, since a rise d is never
            // below 0.1 d when positive, nor above it when zero or negative. The search therefore
            // ends at least one sample earlier.
            while (subIndex > 0)
            {
                R1 = forceTrace.CalculateAverage(subIndex, count);
                R2 = forceTrace.CalculateAverage(subIndex - count, count);

                if (thresholdDiff > 0)
                {
                    if (R1 - R2 < thresholdDiff)
                    {
                        index = subIndex;
                        returnValue = true;
                        break;
                    }
                }
                else if (R1 - R2 > thresholdDiff)
                {
                    index = subIndex;
                    returnValue = true;
                    break;
                }

                subIndex--;
            }

            return returnValue;
        }

        /// <summary>
        /// Scans from the end and returns the highest index whose magnitude is below the threshold.
        /// Returns -1 if no sample qualifies or if the threshold is not positive.
        /// </summary>
        private static int FindFirstIndexBelowThreshold(this List<double> forceTrace, double threshold)
        {
            var index = -1;

            if (forceTrace == null || !forceTrace.Any() || threshold <= 0)
            {
                return index;
            }

            var absValue = Math.Abs(threshold);

            for (var i = forceTrace.Count - 1; i >= 0; i--)
            {
                if (Math.Abs(forceTrace[i]) < absValue)
                {
                    return i;
                }
            }

            return index;
        }

        /// <summary>
        /// Calcualte <paramref name="forceTrace"/> average value in [N] unit.
        /// </summary>
        /// <param name="forceTrace"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <remarks>The force value in <paramref name="forceTrace"/> should be in [N] unit.</remarks>
        /// <returns>Average in [N] unit, otherwise Double.NaN</returns>
        private static double CalculateAverage(this List<double> forceTrace, int start, int count)
        {
            // A start below 0 is moved to 0, and count is cut at the list end, so a window hanging
            // off either end averages only the samples that exist. Example: for a list of 6, start
            // 4 and count 5 average items 4 and 5. If start equals the list length, the range is
            // empty and 0.0 / 0 gives NaN. start must not exceed the list length, because a
            // negative count makes List.GetRange throw.
            var result = double.NaN;

            if (forceTrace == null || !forceTrace.Any() || count <= 0)
            {
                return result;
            }

            if (start < 0)
            {
                start = 0;
            }

            if (forceTrace.Count < start + count)
            {
                count = forceTrace.Count - start;
            }

            var dValues = forceTrace.GetRange(start, count);

            // https://stackoverflow.com/questions/5665685/potential-division-by-zero
            try
            {
                result = dValues.Sum() / dValues.Count;
            }
            catch (Exception exp)
            {
                Log.Error(exp, "{CalculateAverage}", "CalculateAverage");
            }

            return result;
        }

        /// <summary>
        /// Calculate Rate Of Force Development for <paramref name="forceTrace"/> in [N/s] unit.
        /// </summary>
        /// <param name="forceTrace"></param>
        /// <param name="start">Start Index</param>
        /// <param name="count">Count</param>
        /// <param name="frequency">Sampling rate frequency in Hz</param>
        /// <remarks>The force value in <paramref name="forceTrace"/> should be in [N] unit.</remarks>
        /// <returns>RFD in [N/s] unit, otherwise Double.NaN</returns>
        private static double CalculateTimeIntervalRFD(
            this List<double> forceTrace,
            int start,
            int count,
            int frequency = 50)
        {
            // Takes count samples from start, clamped as in CalculateAverage. It finds the
            // largest-magnitude sample in that window and divides it by the window length in
            // seconds, count / frequency. Example: 10 samples at 50 Hz whose largest is 500 N at
            // window index 6 give 500 * 50 / 10 = 2500 N/s. If the largest value sits at window
            // index 0, the result stays NaN.
            var result = double.NaN;

            if (forceTrace == null || !forceTrace.Any() || count <= 0)
            {
                return result;
            }

            if (start < 0)
            {
                start = 0;
            }

            if (forceTrace.Count < start + count)
            {
                count = forceTrace.Count - start;
            }

            var dList = forceTrace.GetRange(start, count);
            var iMaxDoubleAbs2N = MaxAbsoluteIndex(dList);

            if (iMaxDoubleAbs2N > 0 && iMaxDoubleAbs2N < dList.Count)
            {
                // count here is the trimmed length, so a window cut short by the end of the trace
                // is divided by its real duration.
                result = dList[iMaxDoubleAbs2N] * frequency / count;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// One run of samples at or above the impulse threshold. StartIndex and EndIndex mean unset
        /// while -1, and EndIndex stays -1 for a run still open at the end of the trace. Impulse
        /// rebuilds ImpulseData from Data and Frequency on every read, so changes to Data show up
        /// on the next read. Empty Data makes ConvertForceTraceToImpulse return null, which gives
        /// an Impulse of 0.
        /// </summary>
        private class SplitData
        {
            /// <summary>
            /// Frequency defaults to 50 Hz; GetImpulseData overwrites it through the object
            /// initializer.
            /// </summary>
            public SplitData()
            {
                this.StartIndex = -1;
                this.EndIndex = -1;
                this.Data = new List<double>();
                this.Frequency = 50;
            }

            /// <summary>
            /// Start Index of this split in Raw Force Data List.
            /// </summary>
            public int StartIndex { get; set; }

            /// <summary>
            /// End Index of this split in Raw Force Data List.
            /// </summary>
            public int EndIndex { get; set; }

            /// <summary>
            /// Force Data List in [N] unit!
            /// </summary>
            public List<double> Data { get; set; }

            /// <summary>
            /// Impulse in [N⋅s] unit.
            /// </summary>
            public double Impulse => Math.Round(ImpulseData?.Sum() ?? 0, 4);

            /// <summary>
            /// Sampling data rate Frequency.
            /// </summary>
            public int Frequency { get; set; }

            /// <summary>
            /// Impulse Data List in [N⋅s] unit.
            /// </summary>
            private List<double> ImpulseData => ConvertForceTraceToImpulse(this.Data, this.Frequency)?.ToList();
        }
    }
}
