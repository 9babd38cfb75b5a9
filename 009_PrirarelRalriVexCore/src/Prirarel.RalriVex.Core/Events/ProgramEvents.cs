using System;
using System.Collections.Generic;
using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    // The events of the programs' screens (NordBord and ForceFrame publish and handle the same ones).

    /// <summary>
    /// A test button (start, pause, zero, finish, discard, upload) was pressed.
    /// </summary>
    public class TestButtonEvent : PubSubEvent<TestButtonId>
    {
    }

    /// <summary>
    /// Shows a message in the popup of a test button (TestButtonId.None: the upload count's popup): the button, the
    /// text, whether the text is a resource key to look up, the format arguments.
    /// </summary>
    public class TestButtonsPopupEvent : PubSubEvent<(TestButtonId, string, bool, object[])>
    {
    }

    /// <summary>
    /// Finishes the running test (as the finish button does).
    /// </summary>
    public class FinishTestEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Pauses the running test, or starts it when paused (as the start/pause button does).
    /// </summary>
    public class TogglePauseOrStartTestEvent : PubSubEvent
    {
    }

    /// <summary>
    /// A result was turned on or off: the maxima and averages are to be worked out again.
    /// </summary>
    public class MaxAndAverageEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Shows or hides the overlay over the charts.
    /// </summary>
    public class ChartsOverlayIsVisibleEvent : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// A device was selected: its friendly name (null: none).
    /// </summary>
    public class SelectedDeviceEvent : PubSubEvent<string>
    {
    }

    /// <summary>
    /// Opens, closes, toggles or widens the left side bar, showing the view named.
    /// </summary>
    public class SideBarEvent : PubSubEvent<SideBarEventArgument>
    {
    }

    public class SideBarEventArgument
    {
        public bool ToggleLeftSideBar { get; set; }

        public bool IsLeftSideBarOpen { get; set; }

        public bool IsLeftSideBarMax { get; set; }

        public string LeftSideBarView { get; set; }
    }

    /// <summary>
    /// The left side bar's state after a SideBarEvent: open or not, and the view it shows.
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
    /// Shows the schedule of a training program for editing, or hands the edited dates back.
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
