/*
 * Compares adduction and abduction strength for the left and right sides, using the context's
 * maximum force sets. Each force set is observed as a read-only reactive property. CombineLatest
 * pairs the latest adduction with the latest abduction and recomputes three measures whenever
 * either one changes: a normalized ratio pair, a relative-excess pair and a plain quotient. A null
 * force set or side becomes NaN, and each measure falls back in its own way on NaN, infinite or
 * zero input.
 */
using System;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using System.Reactive.Linq;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class AdAbRatioControlViewModel : BindableBase
    {
        /// <summary>
        /// When the parameterless constructor is used this stays null and every reactive property
        /// stays null too.
        /// </summary>
        private readonly GroinBarTestContext groinBarTrainingContext;

        public AdAbRatioControlViewModel()
        {
        }


        public AdAbRatioControlViewModel(GroinBarTestContext groinBarTrainingContext) : this()
        {
            this.groinBarTrainingContext = groinBarTrainingContext;
            AbductionForceSet = this.groinBarTrainingContext.ObserveProperty(m => m.MaxAbduction)
                .ToReadOnlyReactivePropertySlim();
            AdductionForceSet = this.groinBarTrainingContext.ObserveProperty(m => m.MaxAdduction)
                .ToReadOnlyReactivePropertySlim();

            // In every helper the adduction value is value1 and the abduction value is value2.
            LeftRatio = AdductionForceSet
                .CombineLatest(AbductionForceSet,
                    (a, b) => GetRatio(a?.Left, b?.Left))
                .ToReadOnlyReactivePropertySlim();

            RightRatio = AdductionForceSet
                .CombineLatest(AbductionForceSet,
                    (a, b) => GetRatio(a?.Right, b?.Right))
                .ToReadOnlyReactivePropertySlim();

            LeftRatioDifference = AdductionForceSet
                .CombineLatest(AbductionForceSet,
                    (a, b) => GetRatioDifference(a?.Left, b?.Left))
                .ToReadOnlyReactivePropertySlim();

            RightRatioDifference = AdductionForceSet
                .CombineLatest(AbductionForceSet,
                    (a, b) => GetRatioDifference(a?.Right, b?.Right))
                .ToReadOnlyReactivePropertySlim();

            LeftRatio2 = AdductionForceSet
                .CombineLatest(AbductionForceSet,
                    (a, b) => GetRatio2(a?.Left, b?.Left))
                .ToReadOnlyReactivePropertySlim();


            RightRatio2 = AdductionForceSet
                .CombineLatest(AbductionForceSet,
                    (a, b) => GetRatio2(a?.Right, b?.Right))
                .ToReadOnlyReactivePropertySlim();
        }

        public ReadOnlyReactivePropertySlim<ForceSet> AdductionForceSet { get; }
        public ReadOnlyReactivePropertySlim<ForceSet> AbductionForceSet { get; }

        public ReadOnlyReactivePropertySlim<Tuple<double, double>> LeftRatio { get; }
        public ReadOnlyReactivePropertySlim<Tuple<double, double>> RightRatio { get; }

        public ReadOnlyReactivePropertySlim<Tuple<double, double>> LeftRatioDifference { get; }
        public ReadOnlyReactivePropertySlim<Tuple<double, double>> RightRatioDifference { get; }

        public ReadOnlyReactivePropertySlim<double> LeftRatio2 { get; }
        public ReadOnlyReactivePropertySlim<double> RightRatio2 { get; }


        private static Tuple<double, double> GetRatio(double? value1, double? value2)
        {
            // A missing force set makes a?.Left null, which becomes NaN here and lands in the
            // helper's fallback branch.
            return GetRatio(value1 ?? double.NaN, value2 ?? double.NaN);
        }

        /// <summary>
        /// Scales the pair so that the smaller value becomes 1 and the larger becomes its multiple.
        /// For example, 300 and 200 give (1.5, 1), and 200 and 300 give (1, 1.5). Equal inputs, a
        /// zero smaller value, NaN or infinity return the inputs unchanged: (250, 250) stays (250,
        /// 250) and (100, 0) stays (100, 0).
        /// </summary>
        private static Tuple<double, double> GetRatio(double value1, double value2)
        {
            var ratio1 = value1;
            var ratio2 = value2;


            // Unlike GetRatioDifference, invalid input is passed through as-is, so NaN reaches the
            // bound Tuple.
            if (double.IsNaN(value1) ||
                double.IsNaN(value2) ||
                double.IsInfinity(value1) ||
                double.IsInfinity(value2))
            {
                // 何もしない
            }
            else if (value1 > value2 &&
                     value2 != 0)
            {
                ratio1 = value1 / value2;
                ratio2 = 1;
            }
            else if (value1 < value2 &&
                     value1 != 0)
            {
                ratio1 = 1;
                ratio2 = value2 / value1;
            }


            return new Tuple<double, double>(ratio1, ratio2);
        }

        private static double GetRatio2(double? value1, double? value2)
        {
            return GetRatio2(value1 ?? double.NaN, value2 ?? double.NaN);
        }

        /// <summary>
        /// Returns adduction divided by abduction, so 300 and 200 give 1.5. Two zeros count as
        /// balanced and give 1. A zero abduction with a non-zero adduction falls to the division
        /// and yields an infinity.
        /// </summary>
        private static double GetRatio2(double value1, double value2)
        {
            // Stays NaN when either input is NaN or infinite.
            var ratio = double.NaN;

            if (double.IsNaN(value1) ||
                double.IsNaN(value2) ||
                double.IsInfinity(value1) ||
                double.IsInfinity(value2))
            {
                // 何もしない
            }
            else if (value1 == 0 && value2 == 0)
            {
                ratio = 1;
            }
            else
            {
                ratio = value1 / value2;
            }


            return ratio;
        }

        private static Tuple<double, double> GetRatioDifference(double? value1, double? value2)
        {
            return GetRatioDifference(value1 ?? double.NaN, value2 ?? double.NaN);
        }

        /// <summary>
        /// Expresses how much the larger value exceeds the smaller, as a fraction of the smaller,
        /// in the larger value's slot. The other slot is 0. For example, 300 and 200 give (0.5, 0),
        /// and 200 and 300 give (0, 0.5).
        /// </summary>
        private static Tuple<double, double> GetRatioDifference(double value1, double value2)
        {
            // Both slots default to zero, so equal, zero-smaller, NaN or infinite input yields (0,
            // 0) rather than NaN.
            double rto1 = 0;
            double rto2 = 0;

            if (double.IsNaN(value1) ||
                double.IsNaN(value2) ||
                double.IsInfinity(value1) ||
                double.IsInfinity(value2))
            {
                // 何もしない
            }
            else if (value1 > value2 &&
                     value2 != 0)
            {
                rto1 = (value1 - value2) / value2;
            }
            else if (value1 < value2 &&
                     value1 != 0)
            {
                rto2 = (value2 - value1) / value1;
            }


            return new Tuple<double, double>(rto1, rto2);
        }
    }
}
