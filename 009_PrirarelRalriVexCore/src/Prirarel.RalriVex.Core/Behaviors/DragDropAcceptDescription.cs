using System;
using System.Windows;

namespace Prirarel.RalriVex.Core.Behaviors
{
    /// <summary>
    /// Describes how a view model accepts a drag and drop: its handlers of the DragOver and Drop events.
    /// </summary>
    public sealed class DragDropAcceptDescription
    {
        public event Action<DragEventArgs> DragOver;

        public event Action<DragEventArgs> DragDrop;
    }
}
