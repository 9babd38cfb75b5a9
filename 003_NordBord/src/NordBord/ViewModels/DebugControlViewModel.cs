/*
 * A debug control view model with only an empty constructor, so it exposes no state or commands.
 */
using System.Reactive.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.NordBord.Properties;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    internal class DebugControlViewModel : BindableBase
    {
        public DebugControlViewModel()
        {

        }
    }
}
