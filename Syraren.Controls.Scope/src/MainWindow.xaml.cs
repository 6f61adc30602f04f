/*
 * Main window of the application; it keeps no state and only builds its declared contents.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Utilities.MvvmToolKit;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;

namespace Syraren.Controls.Scope
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Named elements stay null until this call creates them from the markup.
            InitializeComponent();
        }
    }
}
