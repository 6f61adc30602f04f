/*
 * Code-behind that only builds this warning control's layout from its markup when it is
 * constructed and adds no logic of its own.
 */
using System.Windows.Controls;
using System.Windows;


namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for SoftwareLimitsWarningTriangle.xaml
    /// </summary>
    public partial class SoftwareLimitsWarningTriangle : UserControl
    {
        public SoftwareLimitsWarningTriangle()
        {
            InitializeComponent();
        }

    }
}
