/*
 * Drive control panel whose code-behind only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for DriveControl.xaml
    /// </summary>
    public partial class DriveControl : UserControl
    {
        public DriveControl()
        {
            InitializeComponent();
        }
    }
}
