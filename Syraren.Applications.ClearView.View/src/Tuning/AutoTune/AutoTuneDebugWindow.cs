/*
 * A location-persisting window whose code only loads its markup; its layout comes entirely from
 * the XAML.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for AutoTuneDebugWindow.xaml
    /// </summary>
    public partial class AutoTuneDebugWindow : PersistedLocationWindow
    {
        public AutoTuneDebugWindow()
        {
            InitializeComponent();
        }
    }
}
