/*
 * Builds the main window and sets it as OidcInteractiveLogin's owner window.
 */
using Prirarel.RalriVex.Core.Browser;

namespace Prirarel.RalriVex.GroinBar.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
            OidcInteractiveLogin.OwnerWindow = this;
        }
    }
}
