/*
 * Plain window whose constructor only loads its markup-defined content, with no added logic.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class EStopDecRateSetupWindow : Window
    {

        public EStopDecRateSetupWindow()
        {
            InitializeComponent();
        }
    }
}
