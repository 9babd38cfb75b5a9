/*
 * Wraps one test button for binding: an identifier, a pack URI image, visibility, an assignable
 * command and its own popup view model. The six static instances, one per button identifier, are
 * built through the constructor and then an object initializer. Every user of, say, StartButton
 * therefore shares one object, along with its Command, visibility and popup.
 */
using System;
using Prism.Mvvm;
using Prism.Commands;
using Unity;
using Prirarel.RalriVex.Core.Services;
using Serilog;
using System.Windows.Input;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class TestButtonViewModel : BindableBase
    {
        /// <summary>
        /// Static readonly gives one instance per process, so assigning its Command or IsVisible
        /// changes it for every view bound to it.
        /// </summary>
        public static readonly TestButtonViewModel StartButton = new TestButtonViewModel
        {
            ID = TestButtonId.Start,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Start.png"
        };

        public static readonly TestButtonViewModel PauseButton = new TestButtonViewModel
        {
            ID = TestButtonId.Pause,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Pause.png"
        };

        public static readonly TestButtonViewModel ZeroButton = new TestButtonViewModel
        {
            ID = TestButtonId.Zero,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Zero.png"
        };

        public static readonly TestButtonViewModel FinishButton = new TestButtonViewModel
        {
            ID = TestButtonId.Finish,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Finish.png"
        };

        public static readonly TestButtonViewModel DiscardButton = new TestButtonViewModel
        {
            ID = TestButtonId.Discard,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Discard.png"
        };

        public static readonly TestButtonViewModel UploadButton = new TestButtonViewModel
        {
            ID = TestButtonId.Upload,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Upload.png"
        };

        private TestButtonId id;
        public TestButtonId ID
        {
            get { return id; }
            set
            {
                SetProperty(ref id, value);
                // Runs on every assignment, even when SetProperty finds an equal value. The object
                // initializer sets ID after the constructor, so StartButton ends with OwnerName
                // "TestButtonViewModel-Start", replacing the plain class name.
                PopupViewModel.OwnerName = "TestButtonViewModel-" + ID.ToString();
            }
        }

        private string imageSource;
        public string ImageSource
        {
            get { return imageSource; }
            set { SetProperty(ref imageSource, value); }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        private DelegateCommand command;
        public DelegateCommand Command
        {
            get { return command; }
            set { SetProperty(ref command, value); }
        }

        /// <summary>
        /// Created once per button and never replaced.
        /// </summary>
        public PopupViewModel PopupViewModel { get; } = new PopupViewModel();

        public TestButtonViewModel()
        {
            // The static instances never set IsVisible, so they start visible.
            IsVisible = true;
            PopupViewModel.OwnerName = nameof(TestButtonViewModel);
        }

        /// <summary>
        /// Raises a change for ImageSource without assigning it, so bindings re-read the current
        /// value. It is virtual so derived buttons can extend it.
        /// </summary>
        public virtual void NotifyImage()
        {
            RaisePropertyChanged(nameof(ImageSource));
        }

        /// <summary>
        /// Passes every argument unchanged to this button's own popup view model.
        /// </summary>
        public void ShowPopup(string message, bool localize,TimeSpan period, object[] args)
        {
            PopupViewModel.ShowPopup(message, localize, period, args);
        }
    }
}
