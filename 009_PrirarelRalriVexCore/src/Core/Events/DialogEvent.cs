using Prism.Events;

namespace Prirarel.RalriVex.Core.Events
{
    /// <summary>
    /// Shows or closes the dialog (the view in the region "DialogContentRegion").
    /// </summary>
    public class DialogEvent : PubSubEvent<DialogEventArgument> { }

    public class DialogEventArgument
    {
        public bool ShowDialog { get; set; }

        public bool IsClosable { get; set; }

        public bool IsFullSize { get; set; }
    }
}
