/*
 * Drives a motor enable/disable button for the active node by watching its enable-request field
 * and its disabled status bit. From these it derives the button caption, a flag that is true when
 * enable is requested while the drive still reports disabled, and that flag's tooltip. The
 * constructor chooses the enable-request source by node model, subscribes one shared handler to
 * every watched value, and runs that handler once so the properties are right before any change
 * arrives. Dispose removes those subscriptions before disposing the view models and command it
 * created.
 */
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EnableButtonVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Binds to whichever node is active in the network tree at construction time, using the
        /// shared field factory.
        /// </summary>
        public EnableButtonVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance) { }

        public EnableButtonVM(INode node, IFieldVMFactory fieldVmFactory)
        {
            if (node == null) { throw new ArgumentNullException(nameof(node)); }

            // The command is bound to the node here. ToggleEnable exposes it, and Dispose releases
            // it.
            m_toggleEnableCommand = new NodeCommand(node, CommandKey.EnableRequestToggle);

            // ClearPath EC nodes take the request from the controlword parameter. Every
            // other model uses the enable-request bit of the output register.
            if (node.NodeID == cliNodeIds.NODEID_EC)
            {
                (_, m_enableRequest) = fieldVmFactory.TryCreate(node, ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request");
            }
            else
            {
                (_, m_enableRequest) = fieldVmFactory.TryCreate(node, ParameterKeys.OutputRegister, "EnableReq");
            }

            // The output register is looked up directly on the node even when the request field
            // came from another parameter. If the lookup fails, m_outReg stays null and every
            // later use is skipped by the null-conditional.
            node.TryGetBitFieldParam(ParameterKeys.OutputRegister, out m_outReg);
            m_outReg?.ValueChanged.AddHandler(IsEnabled_ValueChanged);

            m_statusDisabled = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "Disabled");

            m_enableRequest.ValueChanged.AddHandler(IsEnabled_ValueChanged);
            m_statusDisabled.ValueChanged.AddHandler(IsEnabled_ValueChanged);

            // This first evaluation replaces the field defaults (caption Disable Motor, flag true)
            // with values computed from the current parameters.
            IsEnabled_ValueChanged(m_enableRequest, EventArgs.Empty);
        }

        #region Core Implementation

        public IReadOnlyCollection<cliNodeIds> AllowedNodes { get; } = NodeAllowLists.AllMotors;

        /// <summary>
        /// Shared by all three subscriptions. The sender is ignored and everything is recomputed
        /// from current values. Example: request true and Disabled true gives caption Disable
        /// Motor, flag true and the tooltip. Request false gives caption Enable Motor and flag
        /// false, whatever the status bit says.
        /// </summary>
        private void IsEnabled_ValueChanged(object sender, EventArgs e)
        {
            if (m_enableRequest != null && m_statusDisabled != null)
            {
                m_outReg?.Refresh();
                EnableCaption = m_enableRequest.ValueBool ? ENABLED_CAPTION : DISABLED_CAPTION;
                ExceptionPreventingEnable = m_enableRequest.ValueBool && m_statusDisabled.ValueBool;
                ExceptionPreventingEnableTooltip = ExceptionPreventingEnable ? ENABLE_TOOLTIP : null;
            }
            else
            {
                // Without both fields the flag is cleared, the tooltip text is still set, and the
                // caption keeps its last value.
                ExceptionPreventingEnable = false;
                ExceptionPreventingEnableTooltip = ENABLE_TOOLTIP;
            }
        }

        private string m_enableCaption = ENABLED_CAPTION;
        public string EnableCaption { get => m_enableCaption; private set => SetProperty(ref m_enableCaption, value); }

        private bool m_exceptionPreventingEnable = true;
        public bool ExceptionPreventingEnable { get => m_exceptionPreventingEnable; private set => SetProperty(ref m_exceptionPreventingEnable, value); }

        private string m_exceptionPreventingEnableTooltip;
        public string ExceptionPreventingEnableTooltip { get => m_exceptionPreventingEnableTooltip; private set => SetProperty(ref m_exceptionPreventingEnableTooltip, value); }

        public IRelayCommand ToggleEnable { get => m_toggleEnableCommand; }

        internal const string ENABLE_TOOLTIP = "Enable is requested but an exception is preventing the servo from turning on.";
        /// <summary>
        /// Captions name the action the button will take, so an active enable request shows Disable
        /// Motor.
        /// </summary>
        internal const string ENABLED_CAPTION = "Disable Motor";
        internal const string DISABLED_CAPTION = "Enable Motor";

        private readonly IFieldVM m_enableRequest;
        private readonly IFieldVM m_statusDisabled;
        /// <summary>
        /// Obtained from the node rather than from a factory, so this class only subscribes and
        /// unsubscribes it and never disposes it.
        /// </summary>
        private readonly IBitFieldParam m_outReg;
        private readonly NodeCommand m_toggleEnableCommand;

        #endregion IMPLEMENTATION

        #region Dispose Support

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Each handler is detached from its source before the field view models and the
                // command are disposed.
                if (disposing)
                {
                    // Remove handlers
                    m_enableRequest.ValueChanged.RemoveHandler(IsEnabled_ValueChanged);
                    m_statusDisabled.ValueChanged.RemoveHandler(IsEnabled_ValueChanged);
                    m_outReg?.ValueChanged.RemoveHandler(IsEnabled_ValueChanged);
                    
                    // Cleanup
                    m_enableRequest.Dispose();
                    m_statusDisabled.Dispose();
                    m_toggleEnableCommand.Dispose();
                }

                m_disposed = true;
            }
        }
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_disposed;

        #endregion
    }
}
