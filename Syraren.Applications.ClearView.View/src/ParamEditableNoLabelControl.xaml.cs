/*
 * Code-behind for a label-less editing control that exposes a TextPadding dependency property for
 * its XAML and a plain TextWrapProperty flag.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Utilities.MvvmToolKit.Controls;


namespace Syraren.Applications.ClearView.View
{
    public partial class ParamEditableNoLabelControl : UserControl
    {
        /// <summary>
        /// Padding defaults to 5 on every side when nothing sets it.
        /// </summary>
        public static DependencyProperty TextPaddingProperty { get; set; } = DependencyProperty.Register(
            "TextPadding",
            typeof(Thickness),
            typeof(ParamEditableNoLabelControl),
            new PropertyMetadata(new Thickness(5.0)));

        /// <summary>
        /// This is an ordinary auto-property, so bindings get no change notification from it.
        /// </summary>
        public bool TextWrapProperty { set; get; }

        public Thickness TextPadding
        {
            get => (Thickness)GetValue(TextPaddingProperty);
            set => SetValue(TextPaddingProperty, value);
        }

        public ParamEditableNoLabelControl()
        {
            InitializeComponent();
        }
    }
}
