// Standard library imports
using System;
using System.Windows;
using System.Windows.Controls;

// Third-party imports
using SciChart.Charting.Visuals;

// Project specific imports
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for AutoTuneWizard.xaml
    /// </summary>
    public partial class AutoTuneWizard : Window
    {
        #region Private

        /// <summary>
        /// Records whether the scope window was open when the wizard started, so that closing the
        /// wizard can restore it; it is readonly because it is set only once, in the constructor.
        /// </summary>
        private readonly bool m_openScopeAfterAutoTune;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoTuneWizard()
        {
            InitializeComponent();

            // No DataContext is assigned in this class, so the view model must already be in place
            // once InitializeComponent has loaded the markup; reading it before that call would
            // find nothing.
            AutoTuneVM autoTuneVM = DataContext as AutoTuneVM;

            if (autoTuneVM == null)
            {
                throw new Exception();
            }

            // Shows the page for the view model's starting state; later pages come only from
            // CurrentState change notifications.
            WizardWindowFrame.NavigationService.Navigate(GetNextAutoTunePage(autoTuneVM));

            Closing              += AutoTuneWizard_Closing;
            autoTuneVM.PropertyChanged += AutoTuneVM_PropertyChanged;

            // This must be read before the Close command runs, or it would see the scope already
            // closed and never reopen it.
            m_openScopeAfterAutoTune = ScopeWindowCommand.WindowOpen;
            ScopeWindowCommand.Close.Execute(this);
        }

        private void AutoTuneVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Dispatcher.Invoke runs the navigation on the window's thread and blocks the thread
            // that raised the event until it finishes, so the view model may raise changes from
            // any thread.
            Dispatcher.Invoke(() =>
            {
                //When the AutoTune state is changing -> go to next page based on next state
                if (e.PropertyName.Equals("CurrentState"))
                {
                    // The page is built from CurrentState as read when this delegate runs, and a
                    // fresh page instance is created on each change.
                    WizardWindowFrame.NavigationService.Navigate(GetNextAutoTunePage((AutoTuneVM)DataContext));
                }
            });
        }

        /// <summary>
        /// Every page gets the same view model instance; a state without a case throws
        /// NotImplementedException, which at startup escapes the constructor.
        /// </summary>
        private Page GetNextAutoTunePage(AutoTuneVM autoTuneVM)
        {
            switch (autoTuneVM.CurrentState)
            {
                case AutoTuneStates.EnabledWarning:
                    return new EnabledWarning(autoTuneVM);
                case AutoTuneStates.SafetyWarning:
                    return new SafetyWarning(autoTuneVM);
                case AutoTuneStates.TorqueLimits:
                    return new TorqueLimits(autoTuneVM);
                case AutoTuneStates.VelocityLimits:
                    return new VelocityLimits(autoTuneVM);
                case AutoTuneStates.MechanicalLimits:
                    return new MechanicalLimits(autoTuneVM);
                case AutoTuneStates.AreaSetup:
                    return new AreaSetup(autoTuneVM);
                case AutoTuneStates.ManualAreaSetup:
                    return new ManualAreaSetup(autoTuneVM);
                case AutoTuneStates.PoweredAreaSetup:
                    return new PoweredAreaSetup(autoTuneVM);
                case AutoTuneStates.Summary:
                    return new Summary(autoTuneVM);
                case AutoTuneStates.AboutToBegin:
                    return new AboutToBegin(autoTuneVM);
                case AutoTuneStates.Progress:
                    return new Progress(autoTuneVM);
                case AutoTuneStates.Disable:
                    return new Disable(autoTuneVM);
                case AutoTuneStates.Finish:
                    return new Finish(autoTuneVM);
                case AutoTuneStates.Shutdown:
                    return new Shutdown(autoTuneVM);
                default:
                    throw new NotImplementedException();
            }
        }

        private void AutoTuneWizard_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel() runs on every close attempt, so a vetoed close calls it again the next time
            // the user closes the window.
            if (!((AutoTuneVM)DataContext).Cancel())
            {
                //Cancel the closing until the wizard is done shutting down
                e.Cancel = true;
                //Leaves the scope window closed
                return;
            }

            //Reopen scope if it had been open before the closing
            if (m_openScopeAfterAutoTune)
            {
                // Only reopens the scope after Cancel() has allowed the close, so a vetoed close
                // never reopens it.
                ScopeWindowCommand.Open.Execute(this);
            }
        }
    }
}
