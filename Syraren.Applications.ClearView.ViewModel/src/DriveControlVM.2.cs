/*
 * Backs the drive control panel for the node that is active at construction. It builds the
 * clear-exceptions and stop-all commands, records the platform type once, and wraps three node
 * parameters as field view models whose changes only raise a notification. Access-level changes
 * recompute ShowAccessWarning. A null active node is tolerated: the fields stay null, no field
 * handlers are hooked, and the derived flags read false.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>Provides the drive control panel with the fields and commands it needs</summary>
    public class DriveControlVM : ObservableObject, IRebindToActiveNode
    {
        private bool m_isEtherCat;

        /// <summary>
        /// Snapshot of the active node at construction; it may be null, so every use below is
        /// null-conditional.
        /// </summary>
        private readonly INode m_node;
        private readonly IFieldVM m_enableRequest;
        private readonly IFieldVM m_statusDisabled;
        private readonly IFieldVM m_statusShutdown;

        public DriveControlVM() : this(ClearView.Instance.NetworkTree, new MotionGeneratorVM(), FieldVMFactory.Instance) { }
        public DriveControlVM(INetworkTree networkTree, MotionGeneratorVM motionGeneratorVM, IFieldVMFactory fieldViewModelFactory)
        {
            // Create command handlers
            m_node = networkTree.ActiveNode;
            ClearExceptions = new ExceptionsClear(Events.EventCollection.Instance, m_node);
            EStopAll = new EStopAll(Events.EventCollection.Instance, networkTree);

            // Hold a reference for creating the proper views
            MotionGeneratorVM = motionGeneratorVM;

            // Create the UI warning based on the user's access level to the node.
            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(Update_ShowAccessWarning);

            // Evaluated once, so a later platform or active-node change is not reflected; a null
            // node gives false.
            IsEtherCat = m_node is not null && m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ECAT_STEPoIP;

            // Each TryCreate tuple's first element is discarded and only the field view model is
            // kept, which later code treats as possibly null.
            if (m_node is not null)
            {
                // Create bindable properties from embedded parameters
                (_, m_enableRequest) = fieldViewModelFactory.TryCreate(m_node, ParameterKeys.REQUEST_ENABLE, "EnableReq");
                (_, m_statusDisabled) = fieldViewModelFactory.TryCreate(m_node, ParameterKeys.MOTOR_ENABLED, "Disabled");
                (_, m_statusShutdown) = fieldViewModelFactory.TryCreate(m_node, ParameterKeys.SHUTDOWN_CAUSE, "ShutdownState");

                // Create the UI for the full control panel based on these contents
                m_enableRequest?.ValueChanged.AddHandler(UpdateEnableButton);
                m_statusDisabled?.ValueChanged.AddHandler(UpdateEnableButton);
                m_statusShutdown?.ValueChanged.AddHandler(UpdateEnableButton);
            }

            // Runs the handler once so the warning matches the current access level before any
            // change event; with a null node it does nothing and the property stays false.
            Update_ShowAccessWarning(this, EventArgs.Empty);
        }

        public IRelayCommand ClearExceptions { get; }
        public IRelayCommand EStopAll { get; }

        public MotionGeneratorVM MotionGeneratorVM { get; }
        public bool IsEtherCat
        {
            get => m_isEtherCat;
            private set => SetProperty(ref m_isEtherCat, value);
        }

        public bool ShowAccessWarning { get; private set; }
        /// <summary>
        /// DirectDrive warns only at exactly the Limit level, Network warns at Advanced or above,
        /// and any other source keeps the previous value. The notification is raised every time
        /// because the auto-property has no SetProperty.
        /// </summary>
        private void Update_ShowAccessWarning(object sender, EventArgs args)
        {
            if (m_node is not null)
            {
                switch (m_node.NetworkSource)
                {
                case cliNodeNetSource.DirectDrive:
                    ShowAccessWarning = m_node.NodeAccessLevel.Current == cliNodeAccessLevel.Limit;
                    break;
                case cliNodeNetSource.Network:
                    ShowAccessWarning = m_node.NodeAccessLevel.Current >= cliNodeAccessLevel.Advanced;
                    break;
                }

                OnPropertyChanged(nameof(ShowAccessWarning));
            }
        }

        public bool ExceptionPreventingEnable
        {
            get
            {
                // True only when all three fields exist and each reads true; e.g. enable requested
                // and Disabled true but ShutdownState false gives false.
                if (m_enableRequest?.ValueBool ?? false)
                {
                    if (m_statusDisabled?.ValueBool ?? false)
                    {
                        return m_statusShutdown?.ValueBool ?? false;
                    }
                }

                return false;
            }
        }

        private void UpdateEnableButton(object sender, EventArgs e)
        {
            // Only a notification: the getter recomputes from the fields when the binding reads it
            // again.
            OnPropertyChanged(nameof(ExceptionPreventingEnable));
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Release event handler
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Update_ShowAccessWarning);
                    m_enableRequest?.ValueChanged.RemoveHandler(UpdateEnableButton);
                    m_statusDisabled?.ValueChanged.RemoveHandler(UpdateEnableButton);
                    m_statusShutdown?.ValueChanged.RemoveHandler(UpdateEnableButton);

                    // Release disposable assets
                    ClearExceptions.Dispose();
                    EStopAll.Dispose();
                    MotionGeneratorVM.Dispose();
                }
            }
        }
    }
}
