/*
 * Post-upgrade dialog that reads the tuning choice from its ClearPathTuningAlertVM when Next is
 * clicked and publishes that choice through TuningOptionChanged. It then acts on the choice
 * through the owning MainWindow's view model by loading a configuration file, opening the
 * auto-tune wizard or running the restore-defaults command. Every choice except keeping the
 * defaults first disables the drive. Two help buttons open linked resources through the shell.
 * Next ends by setting DialogResult, which WPF allows only on a window shown with ShowDialog.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.View
{
    public partial class ClearPathTuningAlertWindow : Window
    {
        public ClearPathTuningAlertWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised on every assignment to Result, even when the value is unchanged.
        /// </summary>
        public IWeakEvent<PropertyChangedEventArgs> TuningOptionChanged => m_tuningOptionChanged;

        private void AutoTuneVideo_Click(object sender, RoutedEventArgs e)
        {
            // On .NET Core, UseShellExecute must be true for the shell to open the resource with
            // its default handler.
            var startInfo = new ProcessStartInfo()
            {
                FileName = Properties.Resources.AutoTuneVideo,
                UseShellExecute = true,
            };
            Process.Start(startInfo);
        }

        private void TwoMotorAxisDocument_Click(object sender, RoutedEventArgs e)
        {
            var startInfo = new ProcessStartInfo()
            {
                FileName = Properties.Resources.TuningTwoMotorAxis,
                UseShellExecute = true,
            };
            Process.Start(startInfo);
        }

        /// <summary>
        /// Starts as -1 cast to TuningOptions and holds that value until Next assigns the user's
        /// choice.
        /// </summary>
        private TuningOptions m_result = (TuningOptions)(-1);
        private TuningOptions Result
        {
            get => m_result;
            set
            {
                m_result = value;
                m_tuningOptionChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
            }
        }

        private readonly WeakEvent<PropertyChangedEventArgs> m_tuningOptionChanged = new WeakEvent<PropertyChangedEventArgs>();

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = Dispatcher.Invoke(() => DataContext);
            // If the DataContext is not the expected view model, the click does nothing and the
            // dialog stays open.
            if (!(dataContext is ClearPathTuningAlertVM clearPathTuningAlertVM)) return;

            Result = clearPathTuningAlertVM.TuningOption;

            Dispatcher.Invoke(() =>
            {
                // Undefined also disables the drive, because only UseDefaultValues leaves it
                // untouched.
                if (Result != TuningOptions.UseDefaultValues)
                    clearPathTuningAlertVM.DisableDrive();
            });

            // If the owner is not a MainWindow with a MainWindowVM, no action runs, but the dialog
            // still closes with true.
            if (Owner is MainWindow main && main.DataContext is MainWindowVM mainWindowVM)
            {
                switch (Result)
                {
                    case TuningOptions.Undefined:
                    case TuningOptions.UseDefaultValues:
                        break;
                    case TuningOptions.LoadConfigurationFile:
                        // When the load returns false, the method returns early and leaves the
                        // dialog open without a result.
                        if (!mainWindowVM.ConfigurationFileVM.LoadConfigurationFile()) return;
                        break;
                    case TuningOptions.TestSingleAxisTraining:
                        Dispatcher.Invoke(() => AutoTuneWizardCommand.Open.Execute(this));
                        break;
                    case TuningOptions.RestoreDefaultValues:
                        // DontAskAboutLoad is saved before the restore and written back
                        // afterwards, so the restore cannot change that preference.
                        var value = mainWindowVM.DontAskAboutLoad.ValueBool;
                        if (!(mainWindowVM.RestoreTuningDefaults is null) &&
                            mainWindowVM.RestoreTuningDefaults.CanExecute(null))
                            mainWindowVM.RestoreTuningDefaults.Execute(null);
                        mainWindowVM.DontAskAboutLoad.ValueBool = value;
                        break;
                    default:
                        Dispatcher.Invoke(() =>
                            LoggerFactorySingleton.Instance.CreateLogger<MainWindow>()
                                .LogDebug("Unknown tuning option: {TuningOption}", Result));
                        break;
                }
            }

            DialogResult = true;
        }
    }
}
