/*
 * A two-state start/pause button built on TestButtonViewModel, adding a second image and two
 * commands. IsMainShown chooses the state: it sets the public ID and swaps the active Command
 * between Command1 and Command2. StartPauseButton is a single static instance whose internal id
 * stays StartPause while its public ID flips between Start and Pause.
 */
using Prism.Commands;
using Prism.Mvvm;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class TestButtonExtendedViewModel : TestButtonViewModel
    {
        TestButtonId internalId;
        string imageSource2;
        bool isMainShown;

        DelegateCommand command1;
        DelegateCommand command2;

        /// <summary>
        /// A single shared instance: internalId is fixed at StartPause while ID starts at Start,
        /// and ImageSource2 holds the pause image.
        /// </summary>
        public static readonly TestButtonExtendedViewModel StartPauseButton = new TestButtonExtendedViewModel
        {
            internalId = TestButtonId.StartPause,
            ID = TestButtonId.Start,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Start.png",
            ImageSource2 = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/Pause.png"
        };

        public TestButtonExtendedViewModel()
        {
            this.isMainShown = true;
        }

        public string ImageSource2
        {
            get { return this.imageSource2; }
            set { this.SetProperty(ref this.imageSource2, value); }
        }

        /// <summary>
        /// The setter always reassigns ID and Command, even when the value did not change. For
        /// example, setting false gives ID Pause with Command2 active, and setting true gives ID
        /// Start with Command1.
        /// </summary>
        public bool IsMainShown
        {
            get
            {
                return this.isMainShown;
            }
            set
            {
                this.SetProperty(ref this.isMainShown, value);

                if (value)
                {
                    this.ID = TestButtonId.Start;
                    this.Command = this.Command1;
                }
                else
                {
                    this.ID = TestButtonId.Pause;
                    this.Command = this.Command2;
                }
            }
        }

        public DelegateCommand Command1
        {
            get { return this.command1; }
            set
            {
                // A new Command1 becomes the active Command right away, whatever IsMainShown
                // currently is.
                if (this.SetProperty(ref this.command1, value))
                {
                    this.Command = this.command1;
                }
            }
        }

        public DelegateCommand Command2
        {
            get { return this.command2; }
            set { this.SetProperty(ref this.command2, value); }
        }

        internal TestButtonId InternalID
        {
            get { return this.internalId; }
            private set { this.SetProperty(ref this.internalId, value); }
        }

        /// <summary>
        /// After the base notifications it also raises ImageSource2, so bindings refresh both
        /// images.
        /// </summary>
        public override void NotifyImage()
        {
            base.NotifyImage();
            this.RaisePropertyChanged("ImageSource2");
        }
    }

}
