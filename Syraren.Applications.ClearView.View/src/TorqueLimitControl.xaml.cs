/*
 * Torque-limit panel whose code-behind only loads its XAML and exposes the WindowManager singleton
 * as a read-only property, read once when the control is created.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TorqueLimitControl.xaml
    /// </summary>
    public partial class TorqueLimitControl : UserControl
    {
        //
        // Constructor.
        //
        public WindowManager WindowManager { get; } = Utilities.MvvmToolKit.WindowManager.Instance;

        public TorqueLimitControl()
        {
            InitializeComponent();
        }
    }
}
