/*
 * Builds the control's layout from its markup on construction and adds no further logic.
 */
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    public partial class EtherHomingControl : UserControl
    {

        public EtherHomingControl()
        {
            InitializeComponent();
        }

    }
}
