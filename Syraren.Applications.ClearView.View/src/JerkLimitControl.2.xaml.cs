/*
 * Code-behind for a WPF user control with two text boxes whose keys are handled before the box
 * sees them. Enter pushes the typed text to its bound source, and PageUp or PageDown steps a value
 * on the JerkLimitVM held in DataContext. Both handlers check the sender and DataContext before
 * looking at the key, so a wrong DataContext throws on any key press, not only on the keys they
 * handle.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for JerkLimitControl.xaml
    /// </summary>
    public partial class JerkLimitControl : UserControl
    {
        public JerkLimitControl()
        {
            InitializeComponent();
        }

        private void AttackTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox ?? throw new ArgumentException($"{nameof(AttackTextBox_PreviewKeyDown)} sender is not a {nameof(TextBox)}");
            var vm = DataContext as JerkLimitVM ?? throw new Exception($"DataContext {DataContext} is not a {nameof(JerkLimitVM)}");

            // When Alt is held, the key arrives as Key.System with the real key in SystemKey, so
            // this unwraps it and Alt+PageUp steps the value too.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Enter:
                    // Copies the current text to the bound property at once, without waiting for
                    // the update trigger the binding declares.
                    tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    break;
                case Key.PageUp:
                    // The step runs on a thread-pool thread and is not awaited, so the handler
                    // returns at once and the view-model method runs off the UI thread.
                    _ = System.Threading.Tasks.Task.Run(() => { vm.IncrementAttack(); });
                    break;
                case Key.PageDown:
                    _ = System.Threading.Tasks.Task.Run(() => { vm.DecrementAttack(); });
                    break;
                default:
                    break;
            }
        }

        private void GStopTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox ?? throw new ArgumentException($"{nameof(GStopTextBox_PreviewKeyDown)} sender is not a {nameof(TextBox)}");
            var vm = DataContext as JerkLimitVM ?? throw new Exception($"DataContext {DataContext} is not a { nameof(JerkLimitVM)}");

            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Enter:
                    // GetBindingExpressionBase also returns multi and priority bindings, where the
                    // attack handler's GetBindingExpression returns only a single binding.
                    var bindingExpression = BindingOperations.GetBindingExpressionBase(tb, TextBox.TextProperty);
                    bindingExpression.UpdateSource();
                    break;
                case Key.PageUp:
                    _ = System.Threading.Tasks.Task.Run(() => { vm.IncrementGStop(); });
                    break;
                case Key.PageDown:
                    _ = System.Threading.Tasks.Task.Run(() => { vm.DecrementGStop(); });
                    break;
                default:
                    break;
            }
        }
    }
}
