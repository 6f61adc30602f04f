/*
 * Code-behind for the AutoTuneDebug window, derived from PersistedLocationWindow; its constructor
 * only loads the XAML.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class AutoTuneDebug : PersistedLocationWindow
    {
        public AutoTuneDebug()
        {
            InitializeComponent();
        }
    }
}
