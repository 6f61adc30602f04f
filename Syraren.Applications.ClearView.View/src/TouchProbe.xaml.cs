/*
 * Code-behind for the TouchProbe window, a PersistedLocationWindow; the constructor only loads the
 * content declared in its XAML.
 */
using Syraren.Applications.ClearView.Model;
using Syraren.Controls.Scope;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;

namespace Syraren.Applications.ClearView.View
{
    public partial class TouchProbe : PersistedLocationWindow
    {
        public TouchProbe()
        {
            InitializeComponent();
        }

    }
}
