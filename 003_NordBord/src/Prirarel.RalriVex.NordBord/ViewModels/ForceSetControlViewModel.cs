/*
 * Specialises DataPairControlViewModel without adding members. Both constructors pass straight to
 * the base, with or without an event aggregator.
 */
using Prism.Events;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    public class ForceSetControlViewModel : DataPairControlViewModel
    {
        public ForceSetControlViewModel() : base()
        { }

        public ForceSetControlViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        { }
    }
}
