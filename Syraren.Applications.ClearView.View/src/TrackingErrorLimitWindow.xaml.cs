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
                var textBox = ((ParamEditableControl)sender).ElementControl.TextBox;
                var binding = textBox.GetBindingExpression(TextBox.TextProperty);
                var index = textBox.CaretIndex;
                // Grouped digits such as 1,500 parse as 1500 under en-US; text that does not parse
                // leaves entered at 0, which is still validated.
                int.TryParse(textBox?.Text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var entered);

                if (textBox != null)
                {
                    textBox.Text = vm.ValidateTrackingError(entered).ToString(CultureInfo.CurrentCulture);
                    textBox.CaretIndex = index;
                }
                binding.UpdateSource();
                binding.UpdateTarget();
                // Marking the key handled stops Enter from reaching the text box itself.
                e.Handled = true;
            }
        }
    }
}
