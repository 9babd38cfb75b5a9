/*
 * Exposes the response log service's collection for a log window to bind to.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal class ResponseLogWindowViewModel : BindableBase
    {
        private readonly IResponseLogService responseLogService;

        public ResponseLogWindowViewModel()
        {
            return;
        }

        public ResponseLogWindowViewModel(IResponseLogService responseLogService)
            : this()
        {
            this.responseLogService = responseLogService;
        }

        /// <summary>
        /// Evaluates to null when there is no service, as after the parameterless constructor.
        /// </summary>
        public ObservableCollection<IResponseLogItem> ResponseLog => this.responseLogService?.ResponseLog;
    }
}
