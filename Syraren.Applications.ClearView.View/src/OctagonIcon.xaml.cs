/*
 * Declares an octagon icon control whose Fill brush is a dependency property defaulting to red, so
 * each instance can be recoloured by style or binding.
 */
using System.Windows;
using System.Windows.Media;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for OctagonIcon.xaml
    /// </summary>
    public partial class OctagonIcon
    {
        /// <summary>
        /// The default is the frozen shared Brushes.Red instance.
        /// </summary>
        public static readonly DependencyProperty FillProperty = 
            DependencyProperty.Register
                (
                    nameof(Fill), 
                    typeof(Brush), 
                    typeof(OctagonIcon),
                    new PropertyMetadata(Brushes.Red)
                );

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public OctagonIcon()
        {
            InitializeComponent();
        }
    }
}
