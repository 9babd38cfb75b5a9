using System;
using System.Windows;

namespace Prirarel.RalriVex.Core.Behaviors
{
    /// <summary>
    /// Describes how a view model accepts a drag and drop: the view hands its DragOver and Drop events on to it.
    /// </summary>
    public sealed class DragDropAcceptDescription
    {
        public event Action<DragEventArgs> DragOver;

        public event Action<DragEventArgs> DragDrop;

        public void OnDragOver(DragEventArgs dragEventArgs)
        {
            this.DragOver?.Invoke(dragEventArgs);
        }

        public void OnDrop(DragEventArgs dragEventArgs)
        {
            this.DragDrop?.Invoke(dragEventArgs);
        }
    }
}
