using Prism.Mvvm;
using System.Windows.Input;

namespace Prirarel.RalriVex.NordBord.ViewModels
{
    public class MenuItemViewModel : BindableBase
    {
        public MenuItemViewModel() { }

        public static MenuItemViewModel DeviceMenu { get;  } = new MenuItemViewModel()
            {
                ID = MenuId.Device,
                ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuDevice.png"
            };
        public static MenuItemViewModel ProgramMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.Program,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuTestType.png"
        };
        public static MenuItemViewModel AthleteMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.Athlete,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuAthlete.png"
        };
        public static MenuItemViewModel PositionMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.Position,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuPosition.png"
        };
        public static MenuItemViewModel HistoryMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.History,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuHistory.png"
        };
        public static MenuItemViewModel SettingsMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.Settings,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuSettings.png"
        };
        public static MenuItemViewModel SupportMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.Support,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuSupport.png"
        };
        public static MenuItemViewModel AboutMenu { get; } = new MenuItemViewModel()
        {
            ID = MenuId.About,
            ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuSupport.png"
        };

        MenuId id;
        /// <summary>
        /// Gets or sets the item ID.
        /// </summary>
        public MenuId ID { get => id; set => SetProperty(ref id, value); }

        string title;
        /// <summary>
        /// Gets or sets the item title.
        /// </summary>
        public string Title { get => title; set => SetProperty(ref title, value ); }

        string imageSource;
        /// <summary>
        /// Gets or sets the item image source.
        /// </summary>
        public string ImageSource { get => imageSource; set => SetProperty(ref imageSource, value); }

        string selectedItem;
        /// <summary>
        /// Gets or sets the currently selected item text.
        /// </summary>
        public string SelectedItem { get => selectedItem; set => SetProperty(ref selectedItem, value ); }

        bool isEnabled = true;
        /// <summary>
        /// Gets or sets the flag indicating the item can be selected.
        /// </summary>
        public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }

        bool isSelected;
        /// <summary>
        /// Gets or sets the flag indicating the item is selected.
        /// </summary>
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }

        ICommand command;
        /// <summary>
        /// Gets or sets the click command.
        /// </summary>
        public ICommand Command { get => command; set => SetProperty(ref command, value); }

        string commandParameter;
        /// <summary>
        /// Gets or sets the click command parameter
        /// </summary>
        public string CommandParameter { get => commandParameter; set => SetProperty(ref commandParameter, value); }
    }
}
