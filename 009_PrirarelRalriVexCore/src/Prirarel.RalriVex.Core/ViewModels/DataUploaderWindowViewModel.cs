/*
 * Bindable view model with no state or commands beyond BindableBase's notification.
 */
using Prism.Common;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal class DataUploaderWindowViewModel : BindableBase
    {
        public DataUploaderWindowViewModel()
        {
        }
    }
}
