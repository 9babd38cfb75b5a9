/*
 * Holds one license entry (a title, a resource path and the license text, which is read only when
 * asked for) that a view can bind to. The load and clear commands are created once in the static
 * constructor and shared by every instance; each instance exposes them through its own properties,
 * and the item to act on is passed as the command parameter. Content works as a cache: loading
 * reads the resource only while Content is empty, and clearing sets it back to null so the next
 * load reads it again.
 */
namespace Prirarel.RalriVex.Core.ViewModels
{
    using System.IO;
    using System.Windows.Input;
    using Prism.Commands;
    using Prism.Mvvm;
    using Serilog;
    using Prirarel.RalriVex.Core;

    public class LicenseItemViewModel : BindableBase
    {
        private string title;
        private string content;
        private string licensePath;

        /// <summary>
        /// The static constructor runs before any instance constructor, so the shared commands
        /// already exist when the instance constructor copies them.
        /// </summary>
        static LicenseItemViewModel()
        {
            LoadContentStaticCommand = new DelegateCommand<LicenseItemViewModel>(LoadContent);
            ClearContentStaticCommand = new DelegateCommand<LicenseItemViewModel>(ClearContent);
        }

        /// <summary>
        /// Every instance points at the same two command objects, so a binding must supply the item
        /// as the parameter or LoadContent logs an error and returns.
        /// </summary>
        public LicenseItemViewModel()
        {
            this.LoadContentCommand = LoadContentStaticCommand;
            this.ClearContentCommand = ClearContentStaticCommand;
        }

        public static ICommand LoadContentStaticCommand { get; private set; }

        public static ICommand ClearContentStaticCommand { get; private set; }

        public ICommand LoadContentCommand { get; private set; }

        public ICommand ClearContentCommand { get; private set; }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.SetProperty(ref this.title, value);
            }
        }

        public string Content
        {
            get
            {
                return this.content;
            }

            set
            {
                this.SetProperty(ref this.content, value);
            }
        }

        public string LicensePath
        {
            get
            {
                return this.licensePath;
            }

            set
            {
                this.SetProperty(ref this.licensePath, value);
            }
        }

        /// <summary>
        /// The guards run in order: a null item, an empty path, then text that is already loaded.
        /// Each one logs and returns before any resource is opened.
        /// </summary>
        private static async void LoadContent(LicenseItemViewModel item)
        {
            if (item == null)
            {
                Log.Error("Unable to load, because [item] is null.");
                return;
            }

            if (string.IsNullOrEmpty(item.LicensePath))
            {
                Log.Error($"Unable to load [{item.Title}]'s license, because license path is not specified.");
                return;
            }

            if (!string.IsNullOrEmpty(item.Content))
            {
                Log.Debug($"Content is already loaded. Avoid re-loading");
                return;
            }

            // When no resource is found, the stream is null, so the reader is null too. A using
            // statement accepts null and skips disposal, which lets the check below report the
            // missing license.
            using (var stream = ResourceLoader.GetResourceStream(item.licensePath))
            using (var reader = stream == null ? null : new StreamReader(stream))
            {
                if (reader == null)
                {
                    Log.Debug($"Unable to find [{item.Title}]'s license at [{item.LicensePath}]");
                    return;
                }

                item.Content = await reader?.ReadToEndAsync();
                return;
            }
        }

        /// <summary>
        /// Once Content is null, the already-loaded guard in LoadContent no longer stops a reload.
        /// </summary>
        private static void ClearContent(LicenseItemViewModel item)
        {
            item.Content = null;
        }
    }
}
