/*
 * A TextBlock whose content comes from its XAML, which the constructor loads with
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for OldFwWarning.xaml
    /// </summary>
    public partial class OldFwWarning : TextBlock
    {
        public OldFwWarning()
        {
            InitializeComponent();
        }
    }
}
