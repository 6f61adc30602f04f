/*
 * A user control with no code beyond loading its markup.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for AutoTuneAreaProgressBar.xaml
    /// </summary>
    public partial class AutoTuneAreaProgressBar : UserControl
    {
        public AutoTuneAreaProgressBar()
        {
            InitializeComponent();
        }
    }
}
