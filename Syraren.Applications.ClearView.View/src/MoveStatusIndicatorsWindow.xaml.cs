/*
 * Plain window for move status indicators that only loads its markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class MoveStatusIndicatorsWindow : Window
    {
        public MoveStatusIndicatorsWindow()
        {
            InitializeComponent();
        }
    }
}
