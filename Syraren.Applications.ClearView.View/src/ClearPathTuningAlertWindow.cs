/*
 * Shows the tuning choice dialog and carries out the chosen option. When Next is clicked, it reads
 * the option from the ClearPathTuningAlertVM data context and records it in Result, which raises
 * TuningOptionChanged for weak subscribers. It then disables the drive unless defaults were
 * chosen, and acts on the owning MainWindow: it flags auto-tune, loads a configuration file, or
 * restores defaults while keeping the DontAskAboutLoad setting. The dialog closes with
 * DialogResult true, except when the data context is wrong or file loading does not return true.
 * Two other buttons open resource-named documents through the shell.
 */
using System.Diagnostics;
using System.Windows;
using Syraren.Applications.ClearView.View.Properties;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.View
{
    public partial class ClearPathTuningAlertWindow : Window
    {
        /// <summary>
        /// Subscribers get the property name "Result" on every assignment to Result, before the
        /// drive is touched or the chosen action runs.
        /// </summary>
        public IWeakEvent<System.ComponentModel.PropertyChangedEventArgs> TuningOptionChanged => m_tuningOptionChanged;

        /// <summary>
        /// Stays Cancel until Next copies the view model's option into it.
        /// </summary>
        private TuningOptions m_result = TuningOptions.Cancel;
        private readonly WeakEvent<System.ComponentModel.PropertyChangedEventArgs> m_tuningOptionChanged = new WeakEvent<System.ComponentModel.PropertyChangedEventArgs>();

        public ClearPathTuningAlertWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the weak event only when the garbage collector finalizes the window, not when
        /// the dialog closes.
        /// </summary>
        ~ClearPathTuningAlertWindow()
        {
            m_tuningOptionChanged.Dispose();
        }

        private void AutoTuneVideo_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true on .NET Core so the shell opens the resource string
            // with its associated handler instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo { FileName = Properties.Resources.AutoTuneVideo, UseShellExecute = true });
        }

        private void TwoMotorAxisDocument_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = Properties.Resources.TuningTwoMotorAxis, UseShellExecute = true });
        }

        private TuningOptions Result
        {
            get => m_result;
            // The event fires on every set, even when the new value equals the old one.
            set
            {
                m_result = value;
                m_tuningOptionChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Result"));
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            object dataContext = null;
            // Reads DataContext on the window's UI thread; from that thread Invoke simply runs the
            // lambda synchronously.
            Dispatcher.Invoke(() => dataContext = DataContext);

            if (!(dataContext is ClearPathTuningAlertVM clearPathTuningAlertVM))
            {
                // Returning here leaves the dialog open with Result unchanged.
                return;
            }

            Result = clearPathTuningAlertVM.TuningOption;

            Dispatcher.Invoke(
                () =>
                {
                    // if we're not using a config file or a default, disable the drive
                    if (Result != TuningOptions.LoadDefaultTuning)
                    {
                        // Every option except LoadDefaultTuning disables the drive here, including
                        // LoadConfiguration and Cancel.
                        clearPathTuningAlertVM.DisableDrive();
                    }
                }
            );

            // Without a MainWindow owner no option is acted on, yet the dialog still closes with
            // true.
            if (Owner is MainWindow mainWindow)
            {
                var vm = mainWindow.DataContext as MainWindowVM;
                switch (Result)
                {
                    case TuningOptions.AutoTune:
                        // This only sets a flag on the main window; nothing in this method starts
                        // the tune.
                        mainWindow.RunAutoTune = true;
                        break;
                    case TuningOptions.LoadConfiguration:

                        // A null vm makes the expression null, which is not true, so the dialog
                        // stays open, just as when loading returns false.
                        if (vm?.ConfigurationFileVM.LoadConfigurationFile() != true)
                        {
                            return;
                        }

                        break;
                    case TuningOptions.LoadDefaultTuning:
                        // The value is captured before the restore and written back afterwards, so
                        // restoring defaults cannot change this preference.
                        bool state = vm?.DontAskAboutLoad.ValueBool ?? false;
                        // If the command is missing or cannot execute, nothing is restored, but
                        // the dialog still closes with true.
                        if (vm?.RestoreTuningDefaults != null && vm.RestoreTuningDefaults.CanExecute(null))
                        {
                            vm.RestoreTuningDefaults.Execute(null);
                        }

                        if (vm != null)
                        {
                            vm.DontAskAboutLoad.ValueBool = state;
                        }

                        break;
                    default:
                        {
                            Dispatcher.Invoke(() => { });
                            break;
                        }
                }

            }

            // Reached for every option that did not return early, Cancel included.
            DialogResult = true;
        }
    }
}
