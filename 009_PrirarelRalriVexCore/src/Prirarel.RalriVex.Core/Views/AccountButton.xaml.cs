/*
 * Code-behind for a Button subclass that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    public partial class AccountButton : Button
    {
        public AccountButton()
        {
            InitializeComponent();
        }
    }
}
