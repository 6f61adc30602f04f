/*
 * Ties the input-actions window to its view model from DataContext. Two view-model events open
 * LimitSwitchWindow or TorqueLimitSmallWindow modally, and the window runs the cancel command when
 * it is closed without a dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syraren.Applications.ClearView.View;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    public partial class InputActionsWindow : Window
    {
        private readonly InputActionsVM m_inputActionsWindowViewModel;

        public InputActionsWindow()
        {
            InitializeComponent();
            // The DataContext must already be an InputActionsVM when InitializeComponent returns.
            // A null DataContext makes the next line throw, and any other type throws here.
            m_inputActionsWindowViewModel = (InputActionsVM)DataContext;
            m_inputActionsWindowViewModel.LimitSwitchNotSetup.AddHandler(LimitSwitch_Click);
            m_inputActionsWindowViewModel.TorqueLimitingNotSetup.AddHandler(TorqueLimit_Click);
            Closing += CancelOnClose;
        }

        private void CancelOnClose(object sender, System.EventArgs e)
        {
            // A close with no DialogResult, such as from the title bar, counts as a cancel. The
            // null-conditional skips the cancel when CancelClick is null.
            if (!DialogResult.HasValue)
                ((ICommand)m_inputActionsWindowViewModel.CancelClick)?.Execute(null);
        }

        private void LimitSwitch_Click(object sender, System.EventArgs e)
        {
            // Passes this window as the command parameter.
            LimitSwitchWindowCommand.OpenModal.Execute(this);
        }

        private void TorqueLimit_Click(object sender, System.EventArgs e)
        {
            TorqueLimitSmallWindowCommand.OpenModal.Execute(this);
        }
    }
}
