/*
 * A TextBlock whose code only loads its markup and adds no behaviour.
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
