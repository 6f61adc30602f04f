/*
 * Runs the Auto-Tune progress page. It shares the wizard view model as its data context, lets
 * Escape press the emergency-stop button from anywhere in the owning window, and shows an error
 * dialog when the progress view model raises ShowTuningError. Window and view-model hooks are
 * attached on Loaded and removed on Unloaded. Unloaded re-arms Loaded, so leaving the page and
 * coming back never stacks duplicate handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class Progress : Page
    {
        /// <summary>
        /// Set on Loaded. While it is null, the error dialog is suppressed.
        /// </summary>
        private Window m_parentWindow;
        private readonly ProgressVM m_progressVM;

        public Progress(ViewModel.AutoTuneVM autoTuneVM) : base()
        {
            InitializeComponent();

            DataContext = autoTuneVM;
            m_progressVM = autoTuneVM.ProgressVM;
            Loaded += Progress_Loaded;
        }

        private void AutoTuneVM_PropertyChanged(object sender,
                                                System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProgressVM.ShowTuningError))
            {
                // Only a change to true shows the dialog. Resetting the flag to false does
                // nothing.
                if (m_progressVM.ShowTuningError && m_parentWindow != null)
                {
                    string text = "There was an error during the Auto-Tune process!" +
                        "\n\nYou can attempt to run the process again. " +
                        "\nIf this problem persists please contact technical support.";

                    MessageBoxParamGroup param = new MessageBoxParamGroup(text,
                                                                          "Auto-Tune Error",
                                                                          MessageBoxButton.OK,
                                                                          MessageBoxImage.Error,
                                                                          MessageBoxResult.OK);

                    MessageBoxWindowCommand.Show(m_parentWindow, param);
                }
            }
        }

        private void Progress_Loaded(object sender, RoutedEventArgs e)
        {
            // The key hook goes on the window rather than the page. Escape then tunnels through
            // here first, whichever control has focus.
            m_parentWindow = Window.GetWindow(this);
            m_parentWindow.PreviewKeyDown += Progress_PreviewKeyDown;

            // Loaded is detached until Unloaded re-attaches it, so each visit subscribes exactly
            // once.
            Loaded -= Progress_Loaded;
            Unloaded += Progress_Unloaded;
            m_progressVM.PropertyChanged += AutoTuneVM_PropertyChanged;
        }

        private void Progress_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_parentWindow != null)
            {
                m_parentWindow.PreviewKeyDown -= Progress_PreviewKeyDown;
            }

            Unloaded -= Progress_Unloaded;
            Loaded += Progress_Loaded;
            m_progressVM.PropertyChanged -= AutoTuneVM_PropertyChanged;
        }

        private void Progress_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Holding Escape sends auto-repeats; only the first press fires the stop.
            if (e.IsRepeat) { return; }

            // CanExecute is checked first, so Escape does nothing while the command is disabled.
            if (e.Key == System.Windows.Input.Key.Escape && EStopButton.Command.CanExecute(this))
            {
                EStopButton.Command.Execute(this);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel.AutoTuneVM)DataContext).Back();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel.AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
