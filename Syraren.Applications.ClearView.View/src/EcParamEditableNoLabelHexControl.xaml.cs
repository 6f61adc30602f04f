/*
 * Builds a parameter editor control from its markup; its code adds nothing beyond calling
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcParamEditableNoLabelHexControl.xaml
    /// </summary>
    public partial class EcParamEditableNoLabelHexControl : UserControl
    {
        public EcParamEditableNoLabelHexControl() : base()
        {
            InitializeComponent();
        }
    }
}
