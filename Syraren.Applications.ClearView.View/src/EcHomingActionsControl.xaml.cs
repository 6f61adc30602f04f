/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// echomingactionscontrol.xaml에 대한 상호 작용 논리
    public partial class EcHomingActionsControl : UserControl
    {
        public EcHomingActionsControl()
        {
            InitializeComponent();
        }
    }
}
