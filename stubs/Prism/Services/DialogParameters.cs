// Stands in for Prism (Prism.Wpf): Prism.Services.Dialogs, a namespace one file names (with no member called); it
// holds Prism's DialogParameters, with none of its members.
namespace Prism.Services.Dialogs
{
    public class DialogParameters
    {
    }
}
