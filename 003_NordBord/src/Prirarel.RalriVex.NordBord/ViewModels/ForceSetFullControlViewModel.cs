/*
 * Wraps a force set data pair for display and, when tagged "Baseline", publishes the model's value
 * as a BaselineEvent through the event aggregator each time the base class sets the left or right
 * side. The creator assigns Tag and EventAggregator after construction, and the aggregator must be
 * set before a set runs on a Baseline-tagged instance.
 */
namespace Prirarel.RalriVex.NordBord.ViewModels
{
    using Prism.Events;
    using Prirarel.RalriVex.Core.Events;
    using Prirarel.RalriVex.Core.Models;
    using Prirarel.RalriVex.Core.ViewModels;

    public class ForceSetFullControlViewModel : DataPairFullControlViewModel
    {
        public ForceSetFullControlViewModel()
        {
            // Empty Constructor for xaml intellisense support
        }

        public ForceSetFullControlViewModel(IDataPair model)
            : base(model)
        {
        }

        public ForceSetFullControlViewModel(IDataPair model, string newId)
            : base(model, newId)
        {
        }

        internal string Tag { get; set; }

        internal IEventAggregator EventAggregator { get; set; }

        ~ForceSetFullControlViewModel()
        {
            this.IsEditable.PropertyChanged -= this.IsEditableChanged_EventHandler;
        }

        protected override void SetLeftHelper()
        {
            if (this.Tag == "Baseline")
            {
                // The payload's Inner is null when the model value is not a ForceSet, because as
                // yields null on a type mismatch.
                this.EventAggregator.GetEvent<BaselineEvent>().Publish(new BaselineEventArgs { Inner = this.Model.Value as ForceSet });
            }
        }

        protected override void SetRightHelper()
        {
            if (this.Tag == "Baseline")
            {
                this.EventAggregator.GetEvent<BaselineEvent>().Publish(new BaselineEventArgs { Inner = this.Model.Value as ForceSet });
            }
        }
    }
}
