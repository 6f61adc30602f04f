/*
 * Code-behind that only builds this control's layout from its markup on construction and adds
 * nothing else.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for HomingSoftLimitsControl.xaml
    /// </summary>
    public partial class HomingSoftLimitsControl : UserControl
    {
        public HomingSoftLimitsControl()
        {
            InitializeComponent();
        }
    }
}
