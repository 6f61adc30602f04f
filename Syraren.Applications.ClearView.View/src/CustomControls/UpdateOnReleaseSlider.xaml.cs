namespace Syraren.Applications.ClearView.View.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class UpdateOnReleaseSlider : Slider
    {
    }
}
