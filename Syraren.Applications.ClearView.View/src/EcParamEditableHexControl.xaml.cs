/*
 * Builds a parameter editor control from its markup; the code adds nothing beyond
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcParamEditableHexControl.xaml
    /// </summary>
    public partial class EcParamEditableHexControl: UserControl
    {
        public EcParamEditableHexControl() : base()
        {
            InitializeComponent();
        }
    }
}
