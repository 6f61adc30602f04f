/*
 * User control that adds a Header string as a dependency property, so markup using the control can
 * set, bind or style it; the value is kept in WPF's property store, not in a field.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MotionGenerator.xaml
    /// </summary>
    public partial class MotionGenerator : UserControl
    {
        public MotionGenerator()
        {
            InitializeComponent();
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(MotionGenerator));
    }
}
