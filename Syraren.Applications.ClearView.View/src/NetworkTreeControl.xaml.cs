/*
 * Network tree panel that loads its XAML and exposes the WindowManager singleton as a read-only
 * property, captured once when the control is created.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NetworkTreeControl.xaml
    /// </summary>
    public partial class NetworkTreeControl : UserControl
    {
        public WindowManager WindowManager { get; } = WindowManager.Instance;

        //
        // Constructors.
        //

        public NetworkTreeControl()
        {
            InitializeComponent();
        }
    }
}
