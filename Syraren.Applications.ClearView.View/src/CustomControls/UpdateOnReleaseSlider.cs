/*
 * A Slider subclass with an empty constructor and empty markup, so all of its behaviour comes from
 * Slider.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Syraren.Applications.ClearView.View.CustomControls
{
    /// <summary>
    /// Interaction logic for UpdateOnReleaseSlider.xaml
    /// </summary>
    public partial class UpdateOnReleaseSlider : Slider
    {
        public UpdateOnReleaseSlider()
        {
        }
    }
}
