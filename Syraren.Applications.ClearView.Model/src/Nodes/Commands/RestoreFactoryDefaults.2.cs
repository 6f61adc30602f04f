/*
 * Restores the node's factory defaults when the access level permits and the drive's real-time
 * status reports Enabled as zero. Execute refreshes and reads that status, remembers the current
 * access level, and calls RestoreFactoryDefaults on the node. On a nonzero error code it shows the
 * error text in a message box through the current thread's dispatcher. Whatever the result, it
 * then requests the remembered level, refreshes the access-level object and, where the
 * PersonalityWasModified parameter is writable, writes zero to it on the drive before raising
 * Executed.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class RestoreFactoryDefaults : INodeCommand
    {
        private readonly cliINode                                       m_cliNode;
        /// <summary>
        /// Looked up only to serve as a guard: Execute does nothing when this parameter was not
        /// found.
        /// </summary>
        private readonly IParameterBase                                 m_disableDelay;
        private readonly INodeAccessLevel                               m_accessLevel;
        /// <summary>
        /// May be null, in which case Execute skips writing zero to it.
        /// </summary>
        private readonly IParameterBase                                 m_nvModified;

        private readonly WeakEvent<EventArgs>						    m_canExecuteChanged			= new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						    m_executed					= new WeakEvent<EventArgs>();

        private bool                                                    m_disposed;
        private readonly IWeakEvent<EventArgs>.EventHandler             m_accessLevelChangedHandler;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        internal RestoreFactoryDefaults(cliINode node, IParamCollection paramCollection, INodeAccessLevel accessLevel)
        {
            m_cliNode                           = node;
            paramCollection.TryGetParamBase(ParameterKeys.DisableDelay, out m_disableDelay);
            paramCollection.TryGetParamBase(ParameterKeys.PersonalityWasModified, out m_nvModified);
            m_accessLevel                       = accessLevel;

            m_accessLevelChangedHandler         = (s, e) => OnCanExecuteChanged();
            m_accessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
        }

        //------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        public IWeakEvent<EventArgs> Executing
        {
            get { throw new NotImplementedException(); }
        }

        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        //------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------

        public bool	CanExecute()
        {
            // Requires an access level of at least AssemblyMode as well as an undisposed instance.
            return !m_disposed
                   && m_accessLevel.Current >= cliNodeAccessLevel.AssemblyMode;
        }

        public void Dispose()
        {
            m_disposed = true;
            m_accessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }
        public void Execute()
        {
            // An early return here, or at the enabled check below, raises no Executed event.
            if (!CanExecute() || m_disableDelay == null)
                return;

            // Refresh is called before Value(), so the enabled test below reads the status just
            // fetched.
            m_cliNode.Status.RT.Refresh();
            // Any nonzero Enabled value aborts the restore; for example, a status with Enabled
            // equal to 1 leaves the node untouched.
            if (m_cliNode.Status.RT.Value().cpm.Enabled != 0u)
                return;

            // Captured before the restore so the same level can be requested again afterwards.
            cliNodeAccessLevel	userNodeAccessLevel = m_accessLevel.Current;
            cliCNErrCode errorCode = m_cliNode.RestoreFactoryDefaults();
            // default(cliCNErrCode) is the zero value of the error-code type, so any other code
            // counts as failure.
            if (errorCode != default(cliCNErrCode))
            {
                cnException error = new cnException(errorCode);
                string errorMessage = error.Message;
                // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, and Invoke
                // blocks until DisplayErrorMessage has run, so Execute waits for the message box
                // call to finish.
                Dispatcher.CurrentDispatcher.Invoke(new Action<string>(DisplayErrorMessage), errorMessage);
            }
            // Runs after a failure too, so the earlier access level is requested back even when
            // the restore reported an error.
            m_accessLevel.RequestSetDiagnosticAccessLevel(userNodeAccessLevel);
            m_accessLevel.Refresh();

            // The null-conditional handles a missing parameter: only a WriteAccess of exactly true
            // proceeds, while false or null both skip.
            if (m_nvModified?.WriteAccess == true)
            {
                uint nvModifiedParamIndex = (uint)m_nvModified.DriveParamIndex();
                // Writes 0 on the drive by parameter index rather than through the parameter
                // object.
                m_cliNode.Info.Ex.Parameter(nvModifiedParamIndex, 0d);
            }
            OnExecuted();
        }

        //------------------------------------------------------------------------
        // Event methods
        //------------------------------------------------------------------------
        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        //------------------------------------------------------------------------
        // Error display
        //------------------------------------------------------------------------
        protected virtual void DisplayErrorMessage(string errorMessage)
        {
            // Shows an error box with only an OK button, whose text puts the node's error message
            // after a fixed heading; the method is virtual, so a subclass can present errors
            // another way.
            Win32Helper.ShowMessageBoxGlobal.Invoke(new MessageBoxParamGroup("Reset to factory defaults failed!\n\nError message:\n" + errorMessage, "Reset to Defaults Failed", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
        }
    }
}
