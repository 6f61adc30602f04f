/*
 * User control whose code-behind only loads its XAML and assigns no DataContext in code.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class AutoTuneAreaProgressBar : UserControl
    {
        public AutoTuneAreaProgressBar()
        {
            InitializeComponent();
        }
    }
}
