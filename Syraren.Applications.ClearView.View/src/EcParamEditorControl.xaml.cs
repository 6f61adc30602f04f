/*
 * User control whose constructor only loads its markup, adding no code behaviour.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    public partial class EcParamEditorControl : UserControl
    {
        public EcParamEditorControl()
        {
            InitializeComponent();
        }
    }
}
