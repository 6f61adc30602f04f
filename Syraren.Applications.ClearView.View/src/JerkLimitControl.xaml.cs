/*
 * Code-behind for the jerk-limit panel. Two PreviewKeyDown handlers give the attack and GStop text
 * boxes keyboard shortcuts: Enter commits a pending edit to the binding source, and the Up and
 * Down arrows step the value through the JerkLimitVM in the DataContext. Both handlers throw if
 * the sender is not a TextBox or the DataContext is not a JerkLimitVM.
 */
using Syraren.Applications.ClearView.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for JerkLimitControl.xaml
    /// </summary>
    public partial class JerkLimitControl : UserControl
    {
        //
        // Constuctors
        //

        public JerkLimitControl()
        {
            InitializeComponent();
        }

        private void AttackTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Check if our sender is a textbox
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                throw new ArgumentException($"{nameof(AttackTextBox_PreviewKeyDown)} sender is not a {nameof(TextBox)}");
            }

            // Make sure our DataContext is a JerkLimitVM
            JerkLimitVM viewModel = DataContext as JerkLimitVM;
            if( viewModel == null )
            {
                throw new InvalidCastException($"DataContext {DataContext} is not a {typeof(JerkLimitVM).Name}");
            }

            // Alt-modified keys arrive as Key.System with the real key in SystemKey, so Alt+Enter
            // and Alt+arrows behave like the plain keys.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch( key )
            {
                case Key.Enter:
                    // Commits only when the text differs from the source, so Enter on an unchanged
                    // box does not rewrite the bound value.
                    var expression = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (expression.IsDirty)
                    {
                        expression.UpdateSource();
                    }
                    break;

                case Key.Up:
                    // The step runs on a thread-pool thread, so the handler returns without
                    // waiting for it. e.Handled stays false, so the text box still receives the
                    // key.
                    Task.Run(() => { viewModel.IncrementAttack(); });
                    break;

                case Key.Down:
                    Task.Run(() => { viewModel.DecrementAttack(); });
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Same flow as AttackTextBox_PreviewKeyDown, applied to the GStop value.
        /// </summary>
        private void GStopTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Check if our sender is a textbox
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                throw new ArgumentException($"{nameof(GStopTextBox_PreviewKeyDown)} sender is not a {nameof(TextBox)}");
            }

            // Make sure our DataContext is a JerkLimitVM
            JerkLimitVM viewModel = DataContext as JerkLimitVM;
            if (viewModel == null)
            {
                throw new InvalidCastException($"DataContext {DataContext} is not a {typeof(JerkLimitVM).Name}");
            }

            // Same Key.System mapping as the attack handler.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Enter:
                    var expression = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (expression.IsDirty)
                    {
                        expression.UpdateSource();
                    }
                    break;

                case Key.Up:
                    Task.Run(() => { viewModel.IncrementGStop(); });
                    break;

                case Key.Down:
                    Task.Run(() => { viewModel.DecrementGStop(); });
                    break;

                default:
                    break;
            }
        }
    }
}
