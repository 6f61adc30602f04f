/*
 * Code-behind for a user control whose constructor just loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TorqueLimitControl.xaml
    /// </summary>
    public partial class TorqueLimitControl : UserControl
    {
        public TorqueLimitControl()
        {
            InitializeComponent();
        }
    }
}
