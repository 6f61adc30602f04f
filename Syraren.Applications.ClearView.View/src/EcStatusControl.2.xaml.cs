/*
 * Code-behind for EcStatusControl; the constructor only builds the visual tree declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcStatusControl.xaml
    /// </summary>
    public partial class EcStatusControl : UserControl
    {
        public EcStatusControl()
        {
            InitializeComponent();
        }
    }
}
