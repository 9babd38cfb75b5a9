/*
 * Holds no state and no behaviour beyond what BindableBase provides.
 */
using Prism.Mvvm;

namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    internal class DebugControlViewModel : BindableBase
    {
        public DebugControlViewModel()
        {
            
        }
    }
}
