/*
 * Drives a two-bar meter of left and right force against a target band. State changes observed on
 * the training context pick an exercise item, whose target sets TargetLowerBound, TargetUpperBound
 * and MaxY and whose move is stored. Each data event from the logger then reads the first sample,
 * reduces it to one left and one right magnitude according to that stored move, and replaces the
 * single value held in each series. The move field links the two paths, so until a target has been
 * applied, samples are read using default(Move). Only the two-argument constructor wires up these
 * events.
 */
using LiveCharts;
using LiveCharts.Geared;
using LiveCharts.Helpers;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    /// <summary>
    /// Prism's SetProperty lets each public setter raise a change notification only when the value
    /// actually differs.
    /// </summary>
    internal class EqMeterControlViewModel : BindableBase
    {
        /// <summary>
        /// データロガー
        /// </summary>
        private readonly IDataLogger dataLogger;

        /// <summary>
        /// グローインバー エクササイズコンテキスト（訓練モードの状態を監視するために使用します）
        /// </summary>
        private readonly GroinBarTrainingContext groinBarTrainingContext;

        /// <summary>
        /// 左の力の値コレクション
        /// </summary>
        /// <value>力の値</value>
        private GearedValues<double> leftForceValues;
        /// <summary>
        /// During normal flow this holds at most one value: the latest left magnitude, or nothing
        /// right after a state change.
        /// </summary>
        public GearedValues<double> LeftForceValues
        {
            get => leftForceValues;
            set => SetProperty(ref leftForceValues, value);
        }

        /// <summary>
        /// 右の力の値コレクション
        /// </summary>
        /// <value>力の値</value>
        private GearedValues<double> rightForceValues;
        public GearedValues<double> RightForceValues
        {
            get => rightForceValues;
            set => SetProperty(ref rightForceValues, value);
        }

        /// <summary>
        /// 左側の力
        /// </summary>
        /// <value>力</value>
        private double leftForce;

        /// <summary>
        /// 右側の力
        /// </summary>
        /// <value>力</value>
        private double rightForce;

        /// <summary>
        /// 最大値 Y
        /// </summary>
        /// <value>最大値</value>
        private double maxY;
        public double MaxY
        {
            get => maxY;
            set => SetProperty(ref maxY, value);
        }

        /// <summary>
        /// ターゲットの上限
        /// </summary>
        /// <value>力</value>
        private double targetUpperBound;
        public double TargetUpperBound
        {
            get => targetUpperBound;
            set => SetProperty(ref targetUpperBound, value);
        }

        /// <summary>
        /// ターゲットの下限
        /// </summary>
        /// <value>力</value>
        private double targetLowerBound;
        public double TargetLowerBound
        {
            get => targetLowerBound;
            set => SetProperty(ref targetLowerBound, value);
        }

        /// <summary>
        /// グローインバー トレーニング状態
        /// </summary>
        /// <value>グローインバー トレーニング状態</value>
        private ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        /// <summary>
        /// 現在の動作
        /// </summary>
        private Move move;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public EqMeterControlViewModel()
        {
            // Each series starts with a single zero entry, because leftForce and rightForce still
            // hold their default 0 at this point.
            this.leftForceValues = new GearedValues<double>() { Quality = Quality.Low };
            this.leftForceValues.Add(this.leftForce);
            this.rightForceValues = new GearedValues<double>() { Quality = Quality.Low };
            this.RightForceValues.Add(this.rightForce);

            // MaxY stays NaN until UpdateTrainingTarget first succeeds with a target.
            this.MaxY = double.NaN;
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="dataLogger">データロガー</param>
        /// <param name="groinBarTrainingContext">グローインバー エクササイズコンテキスト</param>
        public EqMeterControlViewModel(IDataLogger dataLogger, GroinBarTrainingContext groinBarTrainingContext) : this()
        {
            // The parameterless constructor leaves both fields null, which is why the finalizer
            // checks them before unsubscribing.
            this.dataLogger = dataLogger;
            this.groinBarTrainingContext = groinBarTrainingContext;

            // グローインバー トレーニング状態を監視します。
            this.TrainingState = this.groinBarTrainingContext.ObserveProperty(t => t.CurrentTrainingState)
                .ToReadOnlyReactiveProperty<TrainingState>();

            // プロパティ変更時のイベントハンドラーを登録
            this.TrainingState.PropertyChanged += TrainingState_PropertyChanged;
            // データ受信時のイベントハンドラーを登録
            this.dataLogger.DataReceived += DataReceived_EventHandler;
        }

        /// <summary>
        /// デストラクター
        /// </summary>
        ~EqMeterControlViewModel()
        {
            // プロパティ変更時のイベントハンドラーを解除
            if (this.TrainingState != null)
                this.TrainingState.PropertyChanged -= TrainingState_PropertyChanged;
            // データ受信時のイベントハンドラーを解除
            if (this.dataLogger != null)
                this.dataLogger.DataReceived -= DataReceived_EventHandler;
        }

        /// <summary>
        /// イベントハンドラー：グローインバー トレーニング状態プロパティ変更時
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント引数</param>
        private void TrainingState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // トレーニング準備状態、またはトレーニング状態の場合
            switch (this.TrainingState.Value)
            {
                // Getting ready shows the target of the current item, while active training
                // already shows the next item's target. Any other state only clears the series
                // below.
                case Core.Models.Enums.TrainingState.GetReady:    // トレーニング準備状態
                    this.UpdateTrainingTarget(this.groinBarTrainingContext.CurrentExerciseItem);
                    break;

                case Core.Models.Enums.TrainingState.Training:    // トレーニング状態
                    this.UpdateTrainingTarget(this.groinBarTrainingContext.NextExerciseItem);
                    break;
            }

            // コレクションをクリア
            this.LeftForceValues.Clear();
            // Clearing runs on every state change, so both bars stay empty until the next sample
            // arrives.
            this.RightForceValues.Clear();
        }

        /// <summary>
        /// ターゲットを更新
        /// </summary>
        /// <param name="exerciseItem">エクササイズアイテム</param>
        private void UpdateTrainingTarget(ExerciseItem exerciseItem)
        {
            // When no target is available, the bounds, MaxY and move all keep their previous
            // values.
            if (!ExerciseItem.GetTargetIgnoreMovement(exerciseItem, out double targetLowerBound, out double targetUpperBound))
                return;

            this.TargetLowerBound = targetLowerBound;
            this.TargetUpperBound = targetUpperBound;

            // 目標値の10%のレンジを上限に加算して最大値をセット
            double range = targetUpperBound * 0.1;

            // For example, an upper bound of 200 gives a range of 20 and a MaxY of 220. The lower
            // bound plays no part in the axis maximum.
            this.MaxY = this.TargetUpperBound + range;
            // DataReceived_EventHandler reads this to choose which channels become the bar values.
            this.move = exerciseItem.Move;
        }

        // イベントハンドラー：データ受信時
        private void DataReceived_EventHandler(object sender, EventArgs e)
        {
            // Arguments that are not NordBordData are ignored, as are null or empty lists: the
            // null-conditional Any yields null there, and GetValueOrDefault turns that into false.
            if (!(e is NordBordData nordBordData) || ((nordBordData.OutputList?.Any()).GetValueOrDefault() == false))
                return;

            // When the context turns chart tracing off, the series keep whatever they last showed.
            if (!this.groinBarTrainingContext.ShowForceTraceToCharts)
                return;

            // NordBord からのデータは続けて送信されてきますが、ここではリストの先頭のデータを使用します。
            var data = nordBordData.OutputList.FirstOrDefault();

            // 動作によりデータを変更 
            switch (this.move)
            {
                // 内転
                case Move.Inner:
                    // Absolute values make the bar height independent of the sign the device
                    // reports.
                    this.leftForce = Math.Abs(data.LeftInner);
                    this.rightForce = Math.Abs(data.RightInner);
                    break;

                // 外転
                case Move.Outer:
                    this.leftForce = Math.Abs(data.LeftOuter);
                    this.rightForce = Math.Abs(data.RightOuter);
                    break;

                // 三次元
                default:
                    // Any other move takes the larger magnitude on each side; for example,
                    // LeftInner -30 and LeftOuter 12 give 30.
                    this.leftForce = Math.Max(Math.Abs(data.LeftInner), Math.Abs(data.LeftOuter));
                    this.rightForce = Math.Max(Math.Abs(data.RightInner), Math.Abs(data.RightOuter));
                    break;
            }

            // 左
            this.LeftForceValues.Clear();
            // Clearing before adding keeps exactly one point per series, so the chart shows the
            // latest reading rather than a history.
            this.LeftForceValues.Add(this.leftForce);

            // 右
            this.RightForceValues.Clear();
            this.RightForceValues.Add(this.rightForce);
        }
    }
}
