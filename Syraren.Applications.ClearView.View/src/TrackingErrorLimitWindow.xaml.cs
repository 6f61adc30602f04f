/*
 * On Enter in a parameter editor, the text is parsed, passed through the view model's
 * ValidateTrackingError, written back with the caret kept in place, then pushed to the source and
 * reloaded.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    public partial class TrackingErrorLimitWindow : Window
    {
        public TrackingErrorLimitWindow()
        {
            InitializeComponent();
        }

        private void ParamEditableControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var vm = (TrackingErrorLimitVM)DataContext;
            if (e.Key == Key.Enter)
            {
                var t = ((ParamEditableControl)sender).ElementControl.TextBox;
                var be = t.GetBindingExpression(TextBox.TextProperty);
                var index = t.CaretIndex;
                // Grouped digits such as 1,500 parse as 1500 under en-US; text that does not parse
                // leaves old at 0, which is still validated.
                int.TryParse(t?.Text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var old);

                if (t != null)
                {
                    t.Text = vm.ValidateTrackingError(old).ToString(CultureInfo.CurrentCulture);
                    t.CaretIndex = index;
                }
                be.UpdateSource();
                be.UpdateTarget();
                // Marking the key handled stops Enter from reaching the text box itself.
                e.Handled = true;
            }
        }
    }
}
