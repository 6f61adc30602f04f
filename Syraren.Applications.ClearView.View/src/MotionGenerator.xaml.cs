/*
 * User control that loads its XAML and exposes a Header string dependency property, so markup
 * using the control can set or bind a header.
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

        //
        // Dependency Properties.
        //

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(MotionGenerator));
        /// <summary>
        /// Registered without metadata, so Header is null until set.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
