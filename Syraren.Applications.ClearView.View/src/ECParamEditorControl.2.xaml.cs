/*
 * Builds a WPF user control from its XAML markup so it can be placed inside other windows.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcParamEditorControl.xaml
    /// </summary>
    public partial class EcParamEditorControl : UserControl
    {
        public EcParamEditorControl()
        {
            InitializeComponent();
        }
    }
}
