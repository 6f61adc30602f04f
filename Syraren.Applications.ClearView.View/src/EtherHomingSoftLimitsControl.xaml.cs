/*
 * Code-behind that only builds this control's layout from its markup when it is constructed and
 * adds no logic of its own.
 */
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EtherHomingSoftLimitsControl.xaml
    /// </summary>
    public partial class EtherHomingSoftLimitsControl : UserControl
    {
        public EtherHomingSoftLimitsControl()
        {
            InitializeComponent();
        }
    }
}
