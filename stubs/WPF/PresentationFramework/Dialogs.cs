// Stands in for WPF's file dialogs (PresentationFramework, Microsoft.Win32) in the tests' process on Linux, where WPF
// does not run: the members the exporters call, each on the class WPF declares it on. Nobody sits at the dialog: the
// user accepts the proposed name in the initial directory, and the dialog adds the first filter's extension.
using System.IO;

namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        public abstract bool? ShowDialog();
    }

    public abstract class CommonItemDialog : CommonDialog
    {
        public string InitialDirectory { get; set; }
    }

    public abstract class FileDialog : CommonItemDialog
    {
        public string FileName { get; set; }

        public string Filter { get; set; }

        public override bool? ShowDialog()
        {
            this.FileName = Path.Combine(this.InitialDirectory, this.FileName + Path.GetExtension(this.Filter.Split('|')[1]));
            return true;
        }
    }

    public sealed class SaveFileDialog : FileDialog
    {
    }
}
