/*
 * Declares a radio button group control whose only code-behind state is the YesNoMode flag, a
 * dependency property that its markup and styles can read.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    public partial class FieldRadioGroup
    {
        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        public static readonly DependencyProperty YesNoModeProperty = 
            DependencyProperty.Register
                (
                    nameof(YesNoMode), 
                    typeof(bool), 
                    typeof(FieldRadioGroup)
                );
        public bool YesNoMode
        {
            get { return (bool)GetValue(YesNoModeProperty); }
            set { SetValue(YesNoModeProperty, value); }
        }

        public FieldRadioGroup()
        {
            InitializeComponent();
        }
    }
}
