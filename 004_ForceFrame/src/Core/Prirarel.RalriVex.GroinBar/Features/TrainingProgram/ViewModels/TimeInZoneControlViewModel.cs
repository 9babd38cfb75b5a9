/*
 * Adds no behaviour of its own to the data-pair control view model. Its three constructors forward
 * to the matching base constructors, and its finalizer detaches the base IsEditable change
 * handler.
 */
using Prirarel.RalriVex.Core.Models;
using Reactive.Bindings;
using Prism.Commands;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.ViewModels;
using System.Windows;
using Prirarel.RalriVex.Core.Constants;
using Prism.Events;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class TimeInZoneControlViewModel : DataPairFullControlViewModel
    {
        #region Constructors

        public TimeInZoneControlViewModel() : base()
        {
        }

        public TimeInZoneControlViewModel(IDataPair model) : base(model)
        {
        }

        public TimeInZoneControlViewModel(IDataPair model, string newId) : base(model, newId)
        {
        }

        ~TimeInZoneControlViewModel()
        {
            IsEditable.PropertyChanged -= IsEditableChanged_EventHandler;
        }

        #endregion
    }
}
