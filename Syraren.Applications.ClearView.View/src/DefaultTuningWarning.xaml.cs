/*
 * Code-behind for a TextBlock-derived warning element; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    public partial class DefaultTuningWarning : TextBlock
    {
        public DefaultTuningWarning()
        {
            InitializeComponent();
        }
    }
}
