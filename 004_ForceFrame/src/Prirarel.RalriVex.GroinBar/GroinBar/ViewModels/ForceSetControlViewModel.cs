/*
 * Adds nothing to DataPairControlViewModel; the two constructors only reach the matching base
 * constructors.
 */
using Prism.Events;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class ForceSetControlViewModel : DataPairControlViewModel
    {
        public ForceSetControlViewModel()
        {
            
        }

        public ForceSetControlViewModel(IEventAggregator eventAggregator):base(eventAggregator) 
        { 

        }

    }
}
