/*
 * Extends the data-pair control view model so that setting either side publishes the pair's value
 * as a baseline on the event aggregator. Tag decides which field of BaselineEventArgs carries it:
 * "BaselineAdduction" fills Inner, "BaselineAbduction" fills Outer, and any other tag publishes
 * nothing. Tag and EventAggregator are never assigned here, so the creator must set both before a
 * set helper runs with one of those tags.
 */
using Prirarel.RalriVex.Core.Models;
using Prism.Events;
using Reactive.Bindings;
using Prism.Commands;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.ViewModels;
using System.Windows;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class ForceSetFullControlViewModel : DataPairFullControlViewModel
    {
        #region Constructors

        public ForceSetFullControlViewModel() : base()
        {
        }

        public ForceSetFullControlViewModel(IDataPair model) : base(model)
        {
        }

        public ForceSetFullControlViewModel(IDataPair model, string newId) : base(model, newId)
        {
        }

        ~ForceSetFullControlViewModel()
        {
            IsEditable.PropertyChanged -= IsEditableChanged_EventHandler;
        }

        #endregion

        internal string Tag { get; set; }
        internal IEventAggregator EventAggregator { get; set; }

        #region Helpers

        protected override void SetLeftHelper()
        {
            switch (Tag)
            {
                case "BaselineAdduction":
                    // Model.Value as ForceSet yields null when the value is not a ForceSet, so
                    // subscribers can receive a null Inner rather than an exception here.
                    EventAggregator.GetEvent<BaselineEvent>().Publish(new BaselineEventArgs { Inner = Model.Value as ForceSet });
                    break;
                case "BaselineAbduction":
                    EventAggregator.GetEvent<BaselineEvent>().Publish(new BaselineEventArgs { Outer = Model.Value as ForceSet });
                    break;
            }
        }

        /// <summary>
        /// The right side publishes exactly what the left side does. Only Tag chooses Inner or
        /// Outer, so the baseline does not depend on which side was set.
        /// </summary>
        protected override void SetRightHelper()
        {
            switch (Tag)
            {
                case "BaselineAdduction":
                    EventAggregator.GetEvent<BaselineEvent>().Publish(new BaselineEventArgs { Inner = Model.Value as ForceSet });
                    break;
                case "BaselineAbduction":
                    EventAggregator.GetEvent<BaselineEvent>().Publish(new BaselineEventArgs { Outer = Model.Value as ForceSet });
                    break;
            }
        }

        #endregion
    }
}
