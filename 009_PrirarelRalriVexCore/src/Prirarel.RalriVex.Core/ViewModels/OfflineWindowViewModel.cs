/*
 * Publishes the offline service's upload list as a read-only reactive property for a grid, and
 * refreshes it whenever the service reports that UploadList has changed.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    /// <summary>
    /// GPSオフラインサービスViewModel
    /// </summary>
    internal class OfflineWindowViewModel : BindableBase
    {
        private readonly IOfflineService offlineService;

        public OfflineWindowViewModel()
        {
            return;
        }

        public OfflineWindowViewModel(IOfflineService offlineService)
            : this()
        {
            this.offlineService = offlineService;
            // The as-cast yields null unless the service is an OfflineService, and ?. then leaves
            // OfflineList null, which is also its value after the parameterless constructor.
            this.OfflineList = (this.offlineService as OfflineService)
                ?.ObserveProperty(s => s.UploadList)
                .ToReadOnlyReactiveProperty();
        }

        /// <summary>
        /// オフラインリストをDataGridに設定する
        /// </summary>
        public ReadOnlyReactiveProperty<List<OfflineService.OfflineMetaData>> OfflineList { get; }
    }
}
