/*
 * Exposes Permissions read-only and adds INotifyPropertyChanged, so listeners can be told when a
 * property changes.
 */
using System.ComponentModel;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IPermissionsService : INotifyPropertyChanged
    {
        Permissions Permissions { get; }
    }
}
