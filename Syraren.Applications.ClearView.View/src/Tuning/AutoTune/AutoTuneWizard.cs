/*
 * Runs the auto-tune wizard as a view over the XAML-created AutoTuneVM's CurrentState. Every
 * change to CurrentState navigates the frame to a newly built page for that state, and all pages
 * share the one view model. Construction shows the page for the initial state, closes the scope
 * window while remembering whether it was open, and removes the browse back/forward key gestures.
 * On closing, the view model's Cancel decides: refusal keeps the window open, and acceptance
 * reopens the scope window if it had been open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for AutoTuneWizard.xaml
    /// </summary>
    public partial class AutoTuneWizard : Window
    {
        /// <summary>
        /// Captured once, before the constructor closes the scope window.
        /// </summary>
        private readonly bool m_openScopeAfterAutoTune;
        public AutoTuneWizard()
        {
            
            InitializeComponent();

            if (!(DataContext is AutoTuneVM autoTuneVM))
            {
                // Every page and handler casts DataContext to AutoTuneVM, so any other data
                // context stops construction here.
                throw new InvalidOperationException("Error initializing AutoTuneWizard: Wrong DataContext");
            }

            // The first page is shown directly; later pages come only from CurrentState change
            // notifications.
            WizardWindowFrame.NavigationService.Navigate(GetNextAutoTunePage(autoTuneVM));

            Closing += AutoTuneWizard_Closing;
            autoTuneVM.PropertyChanged += AutoTuneVM_PropertyChanged;

            m_openScopeAfterAutoTune = WindowManager.Instance.IsOpen("ScopeWindow");
            WindowManager.Instance.Close.Execute("ScopeWindow");

            // Clear all of the key bindings for navigation, because we __manually__ control navigation in this wizard
            // and we don't want someone to unintentionally go back a page (and cause trouble)
            NavigationCommands.BrowseBack.InputGestures.Clear();
            // NavigationCommands are static, so these cleared gestures apply across the
            // application, not just to this window.
            NavigationCommands.BrowseForward.InputGestures.Clear();
        }

        private void AutoTuneVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles the notification on the window's UI thread and blocks the caller until
            // navigation has been requested.
            Dispatcher.Invoke(
                () =>
                {
                    if (e.PropertyName.Equals("CurrentState", StringComparison.OrdinalIgnoreCase))
                    {
                        // A fresh page is built on every state change, so revisiting a state never
                        // reuses an earlier page instance.
                        WizardWindowFrame.NavigationService.Navigate(GetNextAutoTunePage((AutoTuneVM)DataContext));
                    }
                }
            );
        }

        /// <summary>
        /// For example, AboutToBegin maps to an AboutToBegin page. Any unlisted state throws,
        /// whether from the constructor or the change handler, so each new state needs a case here.
        /// </summary>
        private static Page GetNextAutoTunePage(AutoTuneVM autoTuneVM)
        {
            switch (autoTuneVM.CurrentState)
            {
                case AutoTuneStates.SafetyWarning:
                    return new SafetyWarning(autoTuneVM);
                case AutoTuneStates.TorqueLimit:
                    return new TorqueLimits(autoTuneVM);
                case AutoTuneStates.VelocityLimit:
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
                case AutoTuneStates.EnabledWarning:
                    return new EnabledWarning(autoTuneVM);
                case AutoTuneStates.Shutdown:
                    return new Shutdown(autoTuneVM);
                default:
                    throw new NotImplementedException();
            }
        }

        private void AutoTuneWizard_Closing(object sender, CancelEventArgs e)
        {
            if (!((AutoTuneVM)DataContext).Cancel())
            {
                // The page Cancel buttons close the wizard through WindowManager and end up here,
                // so a refused Cancel keeps the window open.
                e.Cancel = true;
            }
            else if (m_openScopeAfterAutoTune)
            {
                // The scope window is restored only when closing goes ahead and only if it was
                // open when the wizard started.
                WindowManager.Instance.Open.Execute("ScopeWindow");
            }
        }
    }
}
