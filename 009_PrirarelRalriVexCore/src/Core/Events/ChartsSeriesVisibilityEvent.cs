/*
 * Payload and Prism event for the visibility of four chart series: inner left, inner right, outer
 * left and outer right. Each series has a nullable visibility value, which starts null, and a
 * separate toggle flag, which starts false.
 */
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    public class ChartsSeriesVisibilityEventArgument
    {
        public ChartsSeriesVisibilityEventArgument()
        {
            IsInnerLeftVisible = null;
            IsInnerRightVisible = null;
            IsOuterLeftVisible = null;
            IsOuterRightVisible = null;

            ToggleInnerLeftVisibility = false;
            ToggleInnerRightVisibility = false;
            ToggleOuterLeftVisibility = false;
            ToggleOuterRightVisibility = false;
        }

        public bool? IsInnerLeftVisible { get; set; }

        public bool? IsInnerRightVisible { get; set; }

        public bool? IsOuterLeftVisible { get; set; }

        public bool? IsOuterRightVisible { get; set; }

        /// <summary>
        /// The toggle flags are independent of the nullable values above, so a new instance has no
        /// visibility value and no toggle set.
        /// </summary>
        public bool ToggleInnerLeftVisibility { get; set; }

        public bool ToggleInnerRightVisibility { get; set; }

        public bool ToggleOuterLeftVisibility { get; set; }

        public bool ToggleOuterRightVisibility { get; set; }
    }

    public class ChartsSeriesVisibilityEvent : PubSubEvent<ChartsSeriesVisibilityEventArgument> { }
}
