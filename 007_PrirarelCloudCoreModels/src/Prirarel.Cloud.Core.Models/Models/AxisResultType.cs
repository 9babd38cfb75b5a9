using Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

namespace Prirarel.Cloud.Core.Models.Models
{
    /// <summary>
    /// A new instance holds the zero member of each enum: Limb.Left, TechnologyType.NordBord,
    /// ForceIndicator.Impulse, ForceFramePadPosition.Inner, ThresholdType.Unspecified and
    /// ThresholdDirection.Below. ThresholdType.Range and ThresholdType.Percentage share the value
    /// 1, so this type cannot tell them apart. AlertThreshold is an int, while the lower and upper
    /// thresholds are decimals.
    /// </summary>
    public class AxisResultType
    {
        /// <summary>
        ///     Gets or sets TestTypeId
        /// </summary>
        public string TestTypeId { get; set; }

        /// <summary>
        ///     Gets or sets ShowTrendLine
        /// </summary>
        public bool ShowTrendLine { get; set; }

        /// <summary>
        ///     Gets or sets Limb
        /// </summary>
        public Limb Limb { get; set; }

        /// <summary>
        ///     Gets or sets Technology
        /// </summary>
        public TechnologyType Technology { get; set; }

        /// <summary>
        ///     Gets or sets ResultId
        /// </summary>
        public int ResultId { get; set; }

        /// <summary>
        ///     Gets or sets ResultName
        /// </summary>
        public string ResultName { get; set; }
        /// <summary>
        ///     Gets or sets GroupName
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        ///     Gets or sets Aggregate
        /// </summary>
        public string Aggregate { get; set; }

        /// <summary>
        ///     Gets or sets Force
        /// </summary>
        public ForceIndicator Force { get; set; }

        /// <summary>
        ///     Gets or sets PadPosition
        /// </summary>
        public ForceFramePadPosition PadPosition { get; set; }

        /// <summary>
        ///     Gets or sets TestPositionId
        /// </summary>
        public string TestPositionId { get; set; }

        /// <summary>
        ///     Gets or sets TestPositionName
        /// </summary>
        public string TestPositionName { get; set; }

        /// <summary>
        ///     Gets or sets AlertThreshold
        /// </summary>
        public int AlertThreshold { get; set; }

        /// <summary>
        ///     Gets or sets LowerAlertThreshold
        /// </summary>
        public decimal LowerAlertThreshold { get; set; }

        /// <summary>
        ///     Gets or sets UpperAlertThreshold
        /// </summary>
        public decimal UpperAlertThreshold { get; set; }

        /// <summary>
        ///     Gets or sets ThresholdType
        /// </summary>
        public ThresholdType ThresholdType { get; set; }

        /// <summary>
        ///     Gets or sets ThresholdDirection
        /// </summary>
        public ThresholdDirection ThresholdDirection { get; set; }
    }
}
