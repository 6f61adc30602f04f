/*
 * Tuning setup window deriving from PersistedLocationWindow; its constructor only builds the
 * window's element tree through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TuningSetupWindow.xaml
    /// </summary>
    public partial class TuningSetupWindow : PersistedLocationWindow
    {
        public TuningSetupWindow()
        {
            InitializeComponent();
        }
    }
}
