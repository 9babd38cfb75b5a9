using System;
using System.Collections.Generic;
using Prism.Events;

namespace Prirarel.RalriVex.GroinBar.Events
{
    /// <summary>
    /// Opens, closes, toggles or maximises the left side bar (the view in the region "LeftSideBarRegion").
    /// </summary>
    public class SideBarEvent : PubSubEvent<SideBarEventArgument>
    {
    }

    public class SideBarEventArgument
    {
        public bool IsLeftSideBarOpen { get; set; }

        public bool ToggleLeftSideBar { get; set; }

        public bool IsLeftSideBarMax { get; set; }

        public string LeftSideBarView { get; set; }
    }

    /// <summary>
    /// Tells what the left side bar shows after a <see cref="SideBarEvent"/>.
    /// </summary>
    public class SideBarResponseEvent : PubSubEvent<SideBarResponseEventArgument>
    {
    }

    public class SideBarResponseEventArgument
    {
        public bool IsLeftSideBarOpen { get; set; }

        public string LeftSideBarView { get; set; }
    }

    /// <summary>
    /// The name of the selected device.
    /// </summary>
    public class SelectedDeviceEvent : PubSubEvent<string>
    {
    }

    /// <summary>
    /// A test button was pressed.
    /// </summary>
    public class TestButtonEvent : PubSubEvent<TestButtonId>
    {
    }

    /// <summary>
    /// Shows a popup message on a test button.
    /// </summary>
    public class TestButtonsPopupEvent : PubSubEvent<(TestButtonId Button, string ImageTooltip, bool IsCentered, object[] args)>
    {
    }

    /// <summary>
    /// Finishes the running test.
    /// </summary>
    public class FinishTestEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Pauses the running test or starts it.
    /// </summary>
    public class TogglePauseOrStartTestEvent : PubSubEvent
    {
    }

    /// <summary>
    /// The max and average forces changed.
    /// </summary>
    public class MaxAndAverageEvent : PubSubEvent
    {
    }

    /// <summary>
    /// An overlay is shown over the charts (or hidden).
    /// </summary>
    public class ChartsOverlayIsVisibleEvent : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// Shows the schedule selection of a training program, and hands back the chosen dates.
    /// </summary>
    public class TrainingProgramSchedulesEvent : PubSubEvent<TrainingProgramSchedulesEventArgument>
    {
    }

    public class TrainingProgramSchedulesEventArgument
    {
        public bool IsSelectionVisible { get; set; }

        public IEnumerable<DateTime> ScheduleDateTimes { get; set; }
    }
}
