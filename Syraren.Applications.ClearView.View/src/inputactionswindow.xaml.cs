/*
 * Code-behind for a dialog whose InputActionsVM comes from its XAML DataContext. Two view-model
 * notifications each make it ask WindowManager.OpenModal to open another window by type name,
 * passing this window first. Closing without a dialog result runs the view model's cancel command.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for InputActionsWindow.xaml
    /// </summary>
    public partial class InputActionsWindow : Window
    {
        private readonly InputActionsVM m_inputActionsWindowViewModel;

        public InputActionsWindow()
        {
            // Must run first: the DataContext cast below needs the view model set by the XAML, and
            // throws if it is another type.
            InitializeComponent();
            // hold reference to viewModel
            m_inputActionsWindowViewModel = (InputActionsVM)DataContext;
            m_inputActionsWindowViewModel.LimitSwitchNotSetup.AddHandler(LimitSwitchNotSetUp);
            m_inputActionsWindowViewModel.TorqueLimitingNotSetup.AddHandler(TorqueLimitingNotSetUp);

            Closing += Window_Closing;
        }

        /// <summary>
        /// gets the WindowManager instance
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;

        private void Window_Closing(object sender, EventArgs e)
        {
            // DialogResult stays null only when nothing set it, e.g. a title-bar close, so cancel
            // then runs.
            if (!DialogResult.HasValue)
                m_inputActionsWindowViewModel.CancelClick?.Execute(null);
        }

        private void LimitSwitchNotSetUp(object sender, EventArgs e)
        {
            var parameters = new object[] { this, "LimitSwitchWindow" };
            ((IRelayCommand<object[]>)WindowManager.OpenModal).Execute(parameters);
        }

        private void TorqueLimitingNotSetUp(object sender, EventArgs e)
        {
            var parameters = new object[] { this, "TorqueLimitSmallWindow" };
            ((IRelayCommand<object[]>)WindowManager.OpenModal).Execute(parameters);

        }
    }
}
