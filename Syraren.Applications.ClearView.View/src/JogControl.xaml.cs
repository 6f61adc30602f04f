/*
 * Jog panel whose code-behind only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for JogControl.xaml
    /// </summary>
    public partial class JogControl : UserControl
    {
        public JogControl()
        {
            InitializeComponent();
        }
    }
}
