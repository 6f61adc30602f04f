/*
 * Code-behind for a PersistedLocationWindow subclass with no handlers or state; the constructor
 * only loads the layout and bindings declared in the XAML.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpMotionControllerWindow.xaml
    /// </summary>
    public partial class IpMotionControllerWindow : PersistedLocationWindow
    {
        public IpMotionControllerWindow()
        {
            InitializeComponent();
        }
    }
}
