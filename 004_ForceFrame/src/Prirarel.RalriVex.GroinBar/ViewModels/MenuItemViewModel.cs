/*
 * Holds the bindable state of one menu bar entry: its id, title, icon, the text of its current
 * choice, enabled and selected flags, and the command with its parameter. Each setter goes through
 * SetProperty, so PropertyChanged is raised only when the stored value actually changes. The
 * static factories return a new preset item with only ID and ImageSource filled in; the owner
 * assigns the command, parameter and label text afterwards.
 */
using System.Windows.Input;

using Prism.Mvvm;


namespace Prirarel.RalriVex.GroinBar.ViewModels
{
    public class MenuItemViewModel : BindableBase
    {
        MenuId id;
        string title;
        string imageSource;
        string selectedItem;
        /// <summary>
        /// Items start enabled, so an item stays clickable until its owner explicitly disables it.
        /// </summary>
        bool isEnabled = true;
        bool isSelected;
        ICommand command;
        string commandParameter;

        public MenuId ID
        {
            get { return this.id; }
            set { this.SetProperty(ref this.id, value); }
        }

        public string Title
        {
            get { return this.title; }
            set { this.SetProperty(ref this.title, value); }
        }

        public string ImageSource
        {
            get { return this.imageSource; }
            set { this.SetProperty(ref this.imageSource, value); }
        }

        /// <summary>
        /// This is the text of the current choice shown on the item, such as the selected athlete
        /// or device, and it is written by the menu bar's event handlers.
        /// </summary>
        public string SelectedItem
        {
            get { return this.selectedItem; }
            set { this.SetProperty(ref this.selectedItem, value); }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.SetProperty(ref this.isEnabled, value); }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.SetProperty(ref this.isSelected, value); }
        }

        /// <summary>
        /// The owner assigns this after construction. Generic commands receive CommandParameter
        /// when the item is clicked, and parameterless ones ignore it.
        /// </summary>
        public ICommand Command
        {
            get { return this.command; }
            set { this.SetProperty(ref this.command, value); }
        }

        public string CommandParameter
        {
            get { return this.commandParameter; }
            set { this.SetProperty(ref this.commandParameter, value); }
        }

        /// <summary>
        /// Each call creates a fresh instance, so two calls never share state; Title, Command and
        /// CommandParameter stay null until the caller sets them.
        /// </summary>
        public static MenuItemViewModel DeviceMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.Device, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuDevice.png" };
        }

        public static MenuItemViewModel ProgramMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.Program, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuTestType.png" };
        }

        public static MenuItemViewModel AthleteMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.Athlete, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuAthlete.png" };
        }

        public static MenuItemViewModel PositionMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.Position, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuPosition.png" };
        }

        public static MenuItemViewModel HistoryMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.History, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuHistory.png" };
        }

        public static MenuItemViewModel SettingsMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.Settings, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuSettings.png" };
        }

        public static MenuItemViewModel SupportMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.Support, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuSupport.png" };
        }

        public static MenuItemViewModel AboutMenu()
        {
            return new MenuItemViewModel() { ID = MenuId.About, ImageSource = "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/MenuSupport.png" };
        }
    }
}
