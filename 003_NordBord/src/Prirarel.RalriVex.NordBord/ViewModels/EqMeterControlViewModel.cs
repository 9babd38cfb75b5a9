/*
 * Drives a two-sided force gauge for NordBord training. Each of the left and right series holds a
 * single point that is replaced on every data packet. A change in the training context's state
 * resets the target band and the gauge maximum from the current or next exercise, and clears both
 * series. Packets update the gauge only while the training context allows force traces.
 */
using LiveCharts.Geared;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.ComponentModel;
using System.Linq;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Win32.USB;
using Prirarel.RalriVex.Win32.USB.Services;
using Prirarel.RalriVex.Win32.USB.Services.Extensions;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class EqMeterControlViewModel : BindableBase
    {
        private readonly IDataLogger dataLogger;
        private readonly NordBordTrainingContext nordBordTrainingContext;
        private GearedValues<double> leftForceValues;
        private GearedValues<double> rightForceValues;
        private double leftForce;
        private double rightForce;

        private double maxY;
        private double targetUpperBound;
        private double targetLowerBound;
        
        public EqMeterControlViewModel()
        {
            leftForceValues = new GearedValues<double>()
            {
                Quality = LiveCharts.Geared.Quality.Low
            };

            // Each series starts with one point at zero, so the gauge has a value before the first
            // data arrives.
            leftForceValues.Add(leftForce);

            rightForceValues = new GearedValues<double>()
            {
                Quality = LiveCharts.Geared.Quality.Low
            };

            // MaxY stays NaN until a target is known.
            RightForceValues.Add(rightForce);

            // Set the default y-max value for the speedometer
            MaxY = double.NaN;
        }

        public EqMeterControlViewModel(
            IDataLogger dataLogger,
            NordBordTrainingContext nordBordTrainingContext) : this()
        {
            this.dataLogger = dataLogger;
            this.nordBordTrainingContext = nordBordTrainingContext;

            // The true argument pushes the current state at once, so TrainingState has a value
            // from the start.
            TrainingState = this
                .nordBordTrainingContext
                .ObserveProperty(t => t.CurrentTrainingState, true)
                .ToReadOnlyReactiveProperty();

            TrainingState.PropertyChanged += TrainingState_PropertyChanged;
            this.dataLogger.DataReceived += DataReceived_EventHandler;
        }

        ~EqMeterControlViewModel()
        {
            if (TrainingState != null)
            {
                TrainingState.PropertyChanged -= TrainingState_PropertyChanged;
            }

            if (dataLogger != null)
            {
                dataLogger.DataReceived -= DataReceived_EventHandler;
            }
        }

        public GearedValues<double> LeftForceValues
        {
            get => leftForceValues;
            set => SetProperty(ref leftForceValues, value);
        }

        public GearedValues<double> RightForceValues
        {
            get => rightForceValues;
            set => SetProperty(ref rightForceValues, value);
        }

        /// <summary>
        /// This is the MaxY property of the speedometer control
        /// </summary>
        public double MaxY
        {
            get => maxY;
            set => SetProperty(ref maxY, value);
        }

        public double TargetUpperBound
        {
            get => targetUpperBound;
            set => SetProperty(ref targetUpperBound, value);
        }

        public double TargetLowerBound
        {
            get => targetLowerBound;
            set => SetProperty(ref targetLowerBound, value);
        }

        private ReadOnlyReactiveProperty<TrainingState> TrainingState { get; }

        private void TrainingState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // GetReady targets the exercise about to begin; RestSet prepares the gauge for the
            // next exercise. Other states change no targets.
            switch (TrainingState.Value)
            {
                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.GetReady:
                    {
                        UpdateTrainingTarget(nordBordTrainingContext.CurrentExerciseItem);
                        break;
                    }

                case Prirarel.RalriVex.Core.Models.Enums.TrainingState.RestSet:
                    {
                        UpdateTrainingTarget(nordBordTrainingContext.NextExerciseItem);
                        break;
                    }
            }
            
            // Clear the graph after changing exercise
            leftForceValues.Clear();
            rightForceValues.Clear();
        }

        /// <summary>
        /// When no target can be read, the bounds and MaxY keep their earlier values.
        /// </summary>
        private void UpdateTrainingTarget(ExerciseItem exerciseItem)
        {
            // Update the speedometer with the target and y-max values
            if(!ExerciseItem.GetTargetIgnoreMovement(exerciseItem, out double targetLowerBound, out double targetUpperBound))
            {
                return;
            }

            TargetLowerBound = targetLowerBound;
            TargetUpperBound = targetUpperBound;

            // The scale is 10% above the upper bound: an upper bound of 300 gives a MaxY of 330.
            double maxExtra = targetUpperBound * 0.1;
            MaxY = TargetUpperBound + maxExtra;
        }

        /// <summary>
        /// Skips anything that is not a NordBordData with at least one output, and skips display
        /// while force traces are switched off.
        /// </summary>
        private void DataReceived_EventHandler(object sender, EventArgs e)
        {
            if (!(e is NordBordData nordBordData) ||
                nordBordData?.OutputList?.Any() != true)
            {
                return;
            }

            if (!nordBordTrainingContext.ShowForceTraceToCharts)
            {
                return;
            }

            // Only the first output of a packet is shown.
            var data = nordBordData.OutputList.FirstOrDefault();

            // Absolute values keep the gauge positive: a LeftInner of -120 shows as 120.
            leftForce = Math.Abs(data.LeftInner);
            rightForce = Math.Abs(data.RightInner);

            // Clearing before adding keeps exactly one point per series.
            leftForceValues.Clear();
            leftForceValues.Add(leftForce);

            rightForceValues.Clear();
            rightForceValues.Add(rightForce);
        }
    }
}
