/*
 * Code-behind that only builds this control's layout from its markup when it is constructed and
 * adds no logic of its own.
 */
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EtherHomingActionsControl.xaml
    /// </summary>
    public partial class EtherHomingActionsControl : UserControl
    {
        public EtherHomingActionsControl()
        {
            InitializeComponent();
        }
    }
}
