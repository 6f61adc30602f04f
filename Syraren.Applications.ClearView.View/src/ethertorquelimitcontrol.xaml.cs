/*
 * Code-behind for a user control that does nothing beyond building the element tree declared in
 * its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EtherTorqueLimitControl.xaml
    /// </summary>
    public partial class EtherTorqueLimitControl : UserControl
    {
        public EtherTorqueLimitControl()
        {
            InitializeComponent();
        }
    }
}
