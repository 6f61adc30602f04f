/*
 * Code-behind that loads its XAML layout and exposes the WindowManager.Instance singleton through
 * a get-only property captured when the window is created.
 */
using System.Windows;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NodeStopWindow.xaml
    /// </summary>
    public partial class NodeStopWindow : Window
    {
        public NodeStopWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// gets the WindowManager instance
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;
    }
}
