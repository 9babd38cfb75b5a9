/*
 * Bindable choice of force target with an enabled flag. The static factories build three preset
 * options, and GetAvailableForceTargets returns them as a read-only list in the order manual, max,
 * rolling average.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class ForceTargetModel : BindableBase
    {
        private ForceTarget value;
        private bool isEnabled;

        public ForceTargetModel()
        {
            // The defaults match the manual preset: enabled, with the Manual target.
            this.isEnabled = true;
            this.value = ForceTarget.Manual;
        }

        public ForceTarget Value 
        { 
            get => this.value; 
            set => SetProperty(ref this.value, value); 
        }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set => SetProperty(ref this.isEnabled, value);
        }

        public static ForceTargetModel GetManualForceTarget()
        {
            return new ForceTargetModel()
            {
                Value = ForceTarget.Manual,
                IsEnabled = true
            };
        }

        /// <summary>
        /// The max and rolling-average presets start disabled, unlike the manual one.
        /// </summary>
        public static ForceTargetModel GetAthleteMaxForceTarget()
        {
            return new ForceTargetModel()
            {
                Value = ForceTarget.Max,
                IsEnabled = false
            };
        }

        public static ForceTargetModel GetAthleteRollingAverageForceTarget()
        {
            return new ForceTargetModel()
            {
                Value = ForceTarget.Average,
                IsEnabled = false
            };
        }

        /// <summary>
        /// Each call builds new instances, so changing Value or IsEnabled in one returned list does
        /// not affect another.
        /// </summary>
        public static IReadOnlyCollection<ForceTargetModel> GetAvailableForceTargets()
        {
            return new List<ForceTargetModel>
            {
                ForceTargetModel.GetManualForceTarget(),
                ForceTargetModel.GetAthleteMaxForceTarget(),
                ForceTargetModel.GetAthleteRollingAverageForceTarget()
            }.AsReadOnly();
        }

        /// <summary>
        /// Returns the enum member name, for example "Manual".
        /// </summary>
        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
