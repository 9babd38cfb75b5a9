/*
 * Opens the data uploader window, counting open windows; DataUploader_Closed runs when it closes.
 */
namespace Prirarel.RalriVex.Core.ViewModels
{
    internal partial class DataUploaderButtonViewModel
    {
        private void LaunchDataUploaderWindow()
        {
            this.windowCount++;
            ToolWindow.Show<DataUploaderWindowViewModel>("Data Uploader", null, null, this.DataUploader_Closed);
        }
    }
}
