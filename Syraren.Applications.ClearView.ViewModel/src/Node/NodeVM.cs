/*
 * Presents one drive or I/O hub on a network to the UI: its enable, e-stop and shutdown state, its
 * motion state, a short list label and a longer window title. The constructor resolves the status
 * bit fields and name parameters from the node and throws if a required one is absent. It then
 * subscribes to their value changes, so every change reruns UpdateProperties. The title also
 * listens to the name, filename and modified-flag parameters, but only while the node is Active,
 * which tracks the network tree's active node. Dispose raises OnDisposing and then detaches every
 * handler that the constructor and Active attached.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node
{
    /// <summary>
    /// Main view model for a single network node.
    /// </summary>
    public class NodeVM : ObservableObject, IDisposable
    {
        public cliIInfo._nodeTypes NodeType => m_node.NodeType;
        /// <summary>
        /// Read through on every get, so Node_AccessLevelChanged only has to raise a change
        /// notification for it.
        /// </summary>
        public cliNodeAccessLevel AccessLevel => m_node.NodeAccessLevel.Current;

        /// <summary>
        /// Determine the motor name or motor filename to display in the UI
        /// </summary>
        [MemberNotNull(nameof(m_nodeLabel))]
        public string NodeLabel
        {
            get => m_nodeLabel;
            protected set => SetProperty(ref m_nodeLabel, value);
        }

        /// <summary>
        /// Title of the node (network, axis and configuration name or file), shown in the TitleBar of the main window.
        /// </summary>
        public string TitleString
        {
            get => m_titleString;
            protected set => SetProperty(ref m_titleString, value);
        }

        /// <summary>
        /// Whether or not this node is the connection being actively shown in the UI
        /// </summary>
        public bool Active
        {
            get => m_active;
            protected set
            {
                // SetProperty returns false when the value does not change, so handlers are added
                // or removed only on a real transition and are never doubled.
                if (SetProperty(ref m_active, value))
                {
                    if (m_active) // if setting active, hook up event to monitor profile changes
                    {
                        ((IParameterBase?)m_nvModified)?.ValueChanged.AddHandler(Invoke_UpdateTitleString);
                        ((IParameterBase)m_motorName).ValueChanged.AddHandler(Invoke_UpdateTitleString);
                        ((IParameterBase?)m_motorFilename)?.ValueChanged.AddHandler(Invoke_UpdateTitleString);
                        // Refreshes at once so the title reflects values that changed while the
                        // node was inactive.
                        UpdateTitleString();
                    }
                    else // if setting inactive, unsub from events
                    {
                        ((IParameterBase?)m_nvModified)?.ValueChanged.RemoveHandler(Invoke_UpdateTitleString);
                        ((IParameterBase)m_motorName).ValueChanged.RemoveHandler(Invoke_UpdateTitleString);
                        ((IParameterBase?)m_motorFilename)?.ValueChanged.RemoveHandler(Invoke_UpdateTitleString);
                    }
                }
            }
        }

        private void Invoke_UpdateTitleString(object sender, EventArgs args)
        {
            UpdateTitleString();
        }

        private void UpdateTitleString()
        {
            // Builds, for example, " [N - Axis 2]: motor name <M> [modified]" for network N, axis
            // 2, no filename, name M and a non-zero modified flag; the leading space stays in the
            // string.
            StringBuilder titleString = new StringBuilder();

            if (IsIpHub)
            {
                titleString.Append($" [{m_networkName} - I/O Hub]:");
            }
            else
            {
                titleString.Append($" [{m_networkName} - Axis {m_node.Address.Node}]:");
            }

            // show the filename if not using a config wizard file
            if (string.IsNullOrWhiteSpace(m_motorFilename?.Value))
            {
                // show name if no file
                if (string.IsNullOrWhiteSpace(m_motorName.Value))
                {
                    // Reached only when both the filename and the name are null, empty or
                    // whitespace.
                    titleString.Append(" Unknown Configuration");
                }
                else
                {
                    titleString.Append($" {(IsIpHub ? "hub" : "motor")} name <{m_motorName.Value}>");
                }
            }
            else
            {
                // A non-blank filename takes precedence over the motor name.
                titleString.Append($" configuration file <{m_motorFilename.Value}>");
            }

            // The flag parameter can be null (on the hub, on one node type, or when the node does
            // not export it), and in that case no marker is added.
            if (m_nvModified != null && m_nvModified.Value != 0)
            {
                titleString.Append(" [modified]");
            }

            // Assigned once at the end, so the UI gets one change notification per rebuild.
            TitleString = titleString.ToString();
        }

        /// <summary>
        /// MemberNotNull tells the compiler that m_nodeLabel is set after this call, which lets the
        /// constructor satisfy the non-nullable field through UpdateProperties.
        /// </summary>
        [MemberNotNull(nameof(m_nodeLabel))]
        private void UpdateNodeLabel()
        {
            // Node numbers are padded to two digits, so axis 3 named M gives "03: M"; the prefix
            // is always empty as set in the constructor.
            NodeLabel = m_labelPrefix + (IsIpHub
                ? $"[I/O Hub]: {m_motorName.Value}"
                : $"{m_node.Address.Node:00}: {m_motorName.Value}"
                );
        }

        /// <summary>
        /// Informs the UI that this node became active
        /// </summary>
        public IRelayCommand SetActiveCommand { get; }

        /// <summary>
        /// Set once in the constructor; it decides whether the status bit fields exist at all and
        /// how the title and label are worded.
        /// </summary>
        public bool IsIpHub { get; }

        public NodeState NodeState
        {
            get => m_nodeState;
            protected set => SetProperty(ref m_nodeState, value);
        }

        public MotionState MotionState
        {
            get => m_motionState;
            protected set => SetProperty(ref m_motionState, value);
        }

        public IList<ErrorObject> ExceptionHistory()
        {
            return m_node.GetExceptionHistory();
        }

        private void Network_ActiveNodeChanged(object sender, EventArgs args)
        {
            // Each node VM compares itself with the tree's active node, so one tree change updates
            // Active on every VM.
            Active = m_node.Equals(m_networkTree.ActiveNode);
        }

        private void Node_AccessLevelChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AccessLevel));
        }

        protected void Property_ValueChanged(object sender, EventArgs args)
        {
            // Any change to a status bit or to the motor name rebuilds the state, title and label
            // together.
            UpdateProperties();
        }

        [MemberNotNull(nameof(m_nodeLabel))]
        protected void UpdateProperties()
        {
            UpdateNodeState();
            if (!IsIpHub)
            {
                // The ! is backed by the constructor, which throws for a non-hub node whose
                // in-motion field is missing; the raw field value is cast directly to MotionState.
                MotionState = (MotionState)m_inMotionField!.Value;
            }

            UpdateTitleString();
            UpdateNodeLabel();
        }
        /// <summary>
        /// Updates the current node state parameter based on event bits from the drive
        /// </summary>
        protected void UpdateNodeState()
        {
            // Each flag is true when its field's value is non-zero.
            bool enabled = m_enabledField != null && m_enabledField.Value != 0U;
            bool eStopEnabled = m_eStopEnabledField != null && m_eStopEnabledField.Value != 0U;
            bool ehshut = m_shutdownField != null && m_shutdownField.Value != 0U;

            // && binds tighter than ||, so a shutdown wins outright, and e-stop alone also counts
            // as shutdown only on the three listed node IDs. For example, shutdown 0, e-stop 1 and
            // enabled 1 on any other node type give EStopAndEnabled.
            if (ehshut || eStopEnabled && (m_node.NodeID == cliNodeIds.NODEID_EC || m_node.NodeID == cliNodeIds.NODEID_IP_NATIVE || m_node.NodeID == cliNodeIds.NODEID_IP))
                NodeState = NodeState.Shutdown;
            else if (eStopEnabled)
                NodeState = (enabled ? NodeState.EStopAndEnabled : NodeState.EStopAndDisabled);
            else
                NodeState = (enabled ? NodeState.Enabled : NodeState.Disabled);
        }

        #region IDisposable
        public IWeakEvent<EventArgs> OnDisposing => m_onDisposing;

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Raised before any handler is removed, so listeners run while the object is
                    // still wired up.
                    m_onDisposing.Invoke(this, new EventArgs());
                    // Going through the Active setter removes the three title handlers if the node
                    // was active.
                    Active = false;
                    m_networkTree.ActiveNodeChanged.RemoveHandler(Network_ActiveNodeChanged);
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

                    m_enabledField?.ValueChanged.RemoveHandler(Property_ValueChanged);
                    m_inMotionField?.ValueChanged.RemoveHandler(Property_ValueChanged);
                    m_eStopEnabledField?.ValueChanged.RemoveHandler(Property_ValueChanged);
                    m_shutdownField?.ValueChanged.RemoveHandler(Property_ValueChanged);
                    ((IParameterBase)m_motorName).ValueChanged.RemoveHandler(Property_ValueChanged);

                    // The event is disposed only after every detach; a second Dispose call skips
                    // all of this because of m_disposed.
                    m_onDisposing.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable

        #region private members
        private readonly INode m_node;
        /// <summary>
        /// These four status fields stay null for the I/O hub; for any other node the constructor
        /// either sets all four or throws.
        /// </summary>
        private readonly IParamField? m_enabledField;
        /// <summary>
        /// Filled from the MotionBlocked bit, which UpdateNodeState treats as the e-stop flag.
        /// </summary>
        private readonly IParamField? m_eStopEnabledField;
        private readonly IParamField? m_inMotionField;
        private readonly IParamField? m_shutdownField;
        private readonly INetworkTree m_networkTree;
        private readonly IParameter<string> m_motorName;
        /// <summary>
        /// Null when the node lacks the filename parameter.
        /// </summary>
        private readonly IParameter<string>? m_motorFilename;
        /// <summary>
        /// Null on the hub, on NODEID_IP nodes, and when the node does not export the
        /// parameter.
        /// </summary>
        private readonly IParameter<uint>? m_nvModified;
        private readonly string m_networkName;

        private string m_titleString = string.Empty;
        private MotionState m_motionState;
        private NodeState m_nodeState;
        /// <summary>
        /// Not initialized at declaration; the constructor's UpdateProperties call gives it its
        /// first value through NodeLabel.
        /// </summary>
        private string m_nodeLabel;
        private readonly string m_labelPrefix;
        private bool m_active;
        private bool m_disposed;
        private readonly WeakEvent<EventArgs> m_onDisposing;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor that configures this NodeVM
        /// </summary>
        public NodeVM(INetworkTree networkTree, INode node)
        {
            // don't initialize ehshut state machine on the I/O HUB
            if (!(IsIpHub = (node.NodeID == cliNodeIds.NODEID_IP_HUB)))
            {
                // All four fields must resolve, and any missing one aborts construction.
                if (node.TryGetField(ParameterKeys.Status1Accum, "Enabled", out IParamField? enabledField)
                    && node.TryGetField(ParameterKeys.Status1Accum, "InMotion", out IParamField? inMotionField)
                    && node.TryGetField(ParameterKeys.Status1Accum, "MotionBlocked", out IParamField? motionBlockedField)
                    && node.TryGetField(ParameterKeys.Status1Accum, "ShutdownState", out IParamField? shutdownField))
                {
                    m_enabledField = enabledField;
                    m_inMotionField = inMotionField;
                    m_eStopEnabledField = motionBlockedField;
                    m_shutdownField = shutdownField;
                }
                else
                {
                    throw new ArgumentException("Node must support the Status1Accum parameter.", nameof(node));
                }
            }

            if (!node.TryGetParam(ParameterKeys.MotorName, out IParameter<string>? motorName))
            {
                throw new ArgumentException("Node must support the MotorName parameter.", nameof(node));
            }

            m_motorName = motorName;
            m_networkTree = networkTree;
            m_networkTree.ActiveNodeChanged.AddHandler(Network_ActiveNodeChanged);
            m_node = node;

            // A failed lookup is tolerated; the field stays null and the title falls back to the
            // motor name.
            m_node.TryGetParam(ParameterKeys.MotorFilename, out m_motorFilename);

            // if this not the I/O Hub or an IP node, try to export the NVMOdified parameter (may not exist on old versions)
            if (!IsIpHub && node.NodeID != cliNodeIds.NODEID_IP)
            {
                m_node.TryGetParam(ParameterKeys.NvModified, out m_nvModified);
            }

            // This runs before m_networkName is assigned; the UpdateProperties call at the end of
            // the constructor rebuilds the title with every field set.
            Active = m_node.Equals(m_networkTree.ActiveNode);

            // this command does not have the ability to remove all references when removed, do not allow user to do so
            SetActiveCommand = new RelayCommandWrapper(() => networkTree.ActiveNodeSetOrDefault(m_node, true));

            // Looks up the network by the node's network address to get the name used in the
            // title.
            m_networkName = m_networkTree.Networks[m_node.Address.Network].Name;

            m_onDisposing = new WeakEvent<EventArgs>();

            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            // Null-conditional, so the hub, which has no status fields, subscribes only to the
            // motor name.
            m_enabledField?.ValueChanged.AddHandler(Property_ValueChanged);
            m_inMotionField?.ValueChanged.AddHandler(Property_ValueChanged);
            m_eStopEnabledField?.ValueChanged.AddHandler(Property_ValueChanged);
            m_shutdownField?.ValueChanged.AddHandler(Property_ValueChanged);
            ((IParameterBase)m_motorName).ValueChanged.AddHandler(Property_ValueChanged);

            m_labelPrefix = "";
            // Sets the initial state, title and label, which also gives m_nodeLabel its first
            // value.
            UpdateProperties();
        }
        #endregion
    }
}
