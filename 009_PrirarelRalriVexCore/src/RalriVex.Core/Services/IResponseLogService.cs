/*
 * Exposes response log items as an ObservableCollection, so subscribers get change notifications
 * as entries are added or removed.
 */
using System.Collections.ObjectModel;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IResponseLogService
    {
        ObservableCollection<IResponseLogItem> ResponseLog { get; }
    }
}
