using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Prirarel.RalriVex.Core.Views
{
    /// <summary>
    /// Interaction logic for TeamInfoControl.xaml
    /// </summary>
    [SuppressMessage(
        "Major Code Smell",
        "S3459:Unassigned members should be removed",
        Justification = "To keep them until after the demo")]
    public partial class TeamInfoControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TeamInfoControl"/> class.
        /// </summary>
        public TeamInfoControl()
        {
            InitializeComponent();
        }
    }
}
