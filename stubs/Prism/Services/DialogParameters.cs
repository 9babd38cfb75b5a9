// Stands in for Prism (Prism.Wpf): Prism.Services.Dialogs, a namespace one file names (with no member called).
using Prism.Common;

namespace Prism.Services.Dialogs
{
    public class DialogParameters : ParametersBase
    {
    }
}
