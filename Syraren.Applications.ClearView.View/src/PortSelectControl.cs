/*
 * User control whose constructor only builds its element tree through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    public partial class PortSelectControl : UserControl
    {
        public PortSelectControl()
        {
            InitializeComponent();
        }
    }
}
