/*
 * Code-behind that only builds this control's layout from its markup on construction and adds no
 * logic of its own.
 */
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for HomingActionsControl.xaml
    /// </summary>
    public partial class HomingActionsControl : UserControl
    {
        public HomingActionsControl()
        {
            InitializeComponent();
        }
    }
}
