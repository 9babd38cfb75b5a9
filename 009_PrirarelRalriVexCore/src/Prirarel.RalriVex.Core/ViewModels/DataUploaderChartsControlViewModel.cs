/*
 * Holds the force series shown on a chart, as two inner and two outer sides. Each DrawData
 * overload first empties every series, then sets the sampling frequency, then fills the series it
 * is given. The frequency also sets xFormatModifier, which XFormatter uses to turn a sample index
 * on the X axis into elapsed time. YFormatter labels Y values in newtons.
 */
using LiveCharts.Geared;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Globalization;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.ViewModels
{
    class DataUploaderChartsControlViewModel : BindableBase, ICharts
    {
        private GearedValues<double> leftForces;
        private GearedValues<double> rightForces;
        private GearedValues<double> outerLeftForces;
        private GearedValues<double> outerRightForces;
        /// <summary>
        /// Milliseconds per sample. It stays 0 until Frequency first accepts a value, so until then
        /// XFormatter turns every index into zero time.
        /// </summary>
        private double xFormatModifier;
        private int frequency;
        public DataUploaderChartsControlViewModel()
        {
            leftForces = new GearedValues<double>();
            rightForces = new GearedValues<double>();
            outerLeftForces = new GearedValues<double>();
            outerRightForces = new GearedValues<double>();

            // The X value is a sample index. At 100 Hz the modifier is 10, so index 25 becomes 250
            // ms before formatting.
            XFormatter = d => TimeSpan.FromMilliseconds(d * xFormatModifier).ToString(CultureInfo.CurrentUICulture, true, false);
            YFormatter = d => $@"{d} N";
        }

        /// <summary>
        /// Goes through the properties, so each series is cleared and disposed, and then the
        /// property is set to null.
        /// </summary>
        ~DataUploaderChartsControlViewModel()
        {
            LeftForces?.Clear();
            LeftForces?.Dispose();
            LeftForces = null;

            RightForces?.Clear();
            RightForces?.Dispose();
            RightForces = null;

            OuterLeftForces?.Clear();
            OuterLeftForces?.Dispose();
            OuterLeftForces = null;

            OuterRightForces?.Clear();
            OuterRightForces?.Dispose();
            OuterRightForces = null;
        }

        public GearedValues<double> LeftForces
        {
            get => leftForces;
            set => SetProperty(ref leftForces, value);
        }


        public GearedValues<double> RightForces
        {
            get => rightForces;
            set => SetProperty(ref rightForces, value);
        }

        public GearedValues<double> OuterLeftForces
        {
            get => outerLeftForces;
            set => SetProperty(ref outerLeftForces, value);
        }

        public GearedValues<double> OuterRightForces
        {
            get => outerRightForces;
            set => SetProperty(ref outerRightForces, value);
        }



        public Func<double, string> XFormatter { get; }
        public Func<double, string> YFormatter { get; }

        public int Frequency
        {
            get => frequency;
            set
            {
                // Values outside 50–200 are dropped without notice, so the earlier frequency and
                // modifier stay in effect.
                if (value < 50 || value > 200) return;
                // The callback runs only when the value actually changes, so the modifier is
                // recalculated only then.
                SetProperty(ref frequency, value, () =>
                {
                    // 変位を時間で返すために周波数を基に時間に変化する倍率を再取得
                    xFormatModifier = 1000d / value;
                });
            }
        }

        /// <summary>
        /// すべてのチャートデータをクリアします。
        /// </summary>
        public void ClearData()
        {
            LeftForces.Clear(); RightForces.Clear();
            OuterLeftForces.Clear(); OuterRightForces.Clear();
        }

        /// <summary>
        /// チャートデータを描画します
        /// </summary>
        public void DrawData(IEnumerable<double> left, IEnumerable<double> right, int frequency = 50)
        {
            // Clearing first keeps points from an earlier draw from mixing with the new data.
            ClearData();
            Frequency = frequency;
            // This overload leaves the outer series empty, because ClearData has just emptied
            // them.
            LeftForces.AddRange(left);
            RightForces.AddRange(right);
        }

        /// <summary>
        /// チャートデータを描画します
        /// </summary>
        public void DrawData(IEnumerable<double> innerLeft, IEnumerable<double> innerRight,
            IEnumerable<double> outerLeft, IEnumerable<double> outerRight, int frequency = 50)
        {
            ClearData();
            Frequency = frequency;
            LeftForces.AddRange(innerLeft);
            RightForces.AddRange(innerRight);
            OuterLeftForces.AddRange(outerLeft);
            OuterRightForces.AddRange(outerRight);
        }
    }
}
