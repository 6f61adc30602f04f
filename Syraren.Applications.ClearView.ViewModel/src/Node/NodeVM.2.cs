/*
 * Presents one motor node to the view as bindable properties: its state, motion state, label,
 * access level and a title string. The constructor requires the motor-name parameter and four
 * fields of the Status1Accum parameter, and throws otherwise. It subscribes to those values so
 * that any change recomputes NodeState, MotionState and NodeLabel through UpdateProperties. The
 * title string is kept current only while this node is the tree's active node. The Active setter
 * adds or removes the title handlers as the tree's ActiveNodeChanged event fires. Dispose reverses
 * every subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node
{
    public class NodeVM : ObservableObject
    {
        private readonly INode m_node;

        /// <summary>
        /// These are bit fields read from the Status1Accum parameter. A non-zero value means the
        /// flag is set.
        /// </summary>
        private readonly IParamField m_enabledField;
        private readonly IParamField m_eStopEnabledField;
        private readonly IParamField m_inMotionField;
        private readonly IParamField m_shutdownField;
        private readonly INetworkTree m_networkTree;

        private readonly IParameter<string> m_motorName;
        /// <summary>
        /// This parameter is optional and may be null when the node lacks it. The title code checks
        /// for that case.
        /// </summary>
        private readonly IParameter<string> m_motorFilename;
        private readonly IParameter<uint> m_nvModified;

        /// <summary>
        /// This is the node's address on its network, cached at construction. It prefixes both
        /// NodeLabel and TitleString.
        /// </summary>
        private readonly int m_multiAddress;

        public cliIInfo._nodeTypes NodeType => m_node.NodeType;

        public cliNodeAccessLevel AccessLevel => m_node.NodeAccessLevel.Current;

        public bool IsEtherCat => m_node.IsEtherCat;

        /// <summary>
        /// This is guaranteed non-null once the constructor finishes, because the constructor ends
        /// by calling UpdateProperties, which sets NodeLabel.
        /// </summary>
        private string m_nodeLabel;

        /// <summary>
        /// Gets the current NodeLabel 
        /// </summary>
        public string NodeLabel
        {
            get => m_nodeLabel;
            [MemberNotNull(nameof(m_nodeLabel))]
            protected set => SetProperty(ref m_nodeLabel, value);
        }

        private string m_titleString = string.Empty;

        /// <summary>
        /// Gets this node's title
        /// </summary>
        public string TitleString
        {
            get => m_titleString;
            protected set => SetProperty(ref m_titleString, value);
        }

        private bool m_active;
        public bool Active
        {
            get => m_active;
            protected set
            {
                // The subscriptions change only when the value actually changes, so repeated sets
                // of the same value cannot add duplicate handlers.
                if (SetProperty(ref m_active, value))
                {
                    // Unsubscribe/subscribe from the handler that updates TitleString

                    if (m_active)
                    {
                        // Each parameter is checked for null because the optional ones may be
                        // missing.
                        if (!(m_nvModified is null))
                            m_nvModified.ValueChanged.AddHandler(Invoke_UpdateTitleString);

                        if (!(m_motorName is null))
                            m_motorName.ValueChanged.AddHandler(Invoke_UpdateTitleString);

                        if (!(m_motorFilename is null))
                            m_motorFilename.ValueChanged.AddHandler(Invoke_UpdateTitleString);

                        // The title is rebuilt immediately on activation, since changes made while
                        // inactive were not tracked.
                        UpdateTitleString();
                    }
                    else
                    {
                        if (!(m_nvModified is null))
                            m_nvModified.ValueChanged.RemoveHandler(Invoke_UpdateTitleString);

                        if (!(m_motorName is null))
                            m_motorName.ValueChanged.RemoveHandler(Invoke_UpdateTitleString);

                        if (!(m_motorFilename is null))
                            m_motorFilename.ValueChanged.RemoveHandler(Invoke_UpdateTitleString);
                    }
                }
            }
        }

        private void Invoke_UpdateTitleString(object? sender, EventArgs args) => UpdateTitleString();

        private void UpdateTitleString()
        {
            var titleString = new StringBuilder();
            titleString.Append(string.Format(" [Axis {0}]:", m_multiAddress));

            // The configuration file name wins over the motor name, and "Unknown Configuration" is
            // used only when both are blank. For example, address 2 with no file, motor name M1
            // and a non-zero modified flag gives " [Axis 2]: motor name <M1> [modified]".
            if (string.IsNullOrWhiteSpace(m_motorFilename?.Value))
            {
                if (string.IsNullOrWhiteSpace(m_motorName.Value))
                {
                    titleString.Append(" Unknown Configuration");
                }
                else
                {
                    titleString.Append($" motor name <{m_motorName.Value}>");
                }
            }
            else
            {
                titleString.Append($" configuration file <{m_motorFilename.Value}>");
            }

            // When the modified parameter is absent, the tag is never shown.
            if (!(m_nvModified is null) && m_nvModified.Value != 0)
            {
                titleString.Append(" [modified]");
            }

            TitleString = titleString.ToString();
        }

        /// <summary>
        /// Executing this asks the tree to make this node active. The tree's ActiveNodeChanged
        /// event then sets Active.
        /// </summary>
        public IRelayCommand SetActiveCommand { get; }

        private NodeStateEnum m_nodeState;
        /// <summary>
        /// Gets the current state of the node.
        /// </summary>
        public NodeStateEnum NodeState
        {
            get => m_nodeState;
            protected set => SetProperty(ref m_nodeState, value);
        }

        private MotionStateEnum m_motionState;
        /// <summary>
        /// Gets the node MotionState
        /// </summary>
        public MotionStateEnum MotionState
        {
            get => m_motionState;
            protected set => SetProperty(ref m_motionState, value);
        }

        /// <summary>
        /// This is fetched from the node on every call rather than cached.
        /// </summary>
        public IList<ErrorObject> ExceptionHistory() => m_node.GetExceptionHistory();

        public NodeVM(INetworkTree networkTree, INode node)
        {
            // The && chain stops at the first missing item. In that case the else branch throws
            // and no handlers have been attached yet.
            if (node.TryGetParam(ParameterKeys.MotorName, out IParameter<string>? motorName)
                && node.TryGetField(ParameterKeys.Status1Accum, "Enabled", out IParamField? enabled)
                && node.TryGetField(ParameterKeys.Status1Accum, "InMotion", out IParamField? inMotion)
                && node.TryGetField(ParameterKeys.Status1Accum, "MotionBlocked", out IParamField? eStopEnabled)
                && node.TryGetField(ParameterKeys.Status1Accum, "ShutdownState", out IParamField? shutdownState))
            {
                m_motorName = motorName;
                m_enabledField = enabled;
                m_inMotionField = inMotion;
                m_eStopEnabledField = eStopEnabled;
                m_shutdownField = shutdownState;
                m_networkTree = networkTree;
                m_networkTree.ActiveNodeChanged.AddHandler(ActiveNodeChanged_Handler);
            }
            else
            {
                // These are fatal errors and should throw
                throw new ArgumentException($"Node must support the MotorName and Status1Accum parameters.", nameof(node));
            }

            // Optional parameters
            m_node = node;
            // Absence of these parameters is tolerated, so their return values are ignored.
            m_node.TryGetParam(ParameterKeys.ActiveConfigurationFile, out m_motorFilename);
            m_node.TryGetParam(ParameterKeys.NvmdataModified, out m_nvModified);

            // If this node is already active, this subscribes the title handlers and builds
            // TitleString.
            Active = m_node.Equals(m_networkTree.ActiveNode);

            // The lambda captures the tree passed to the constructor and this node.
            SetActiveCommand = new RelayCommand(() => networkTree.ActiveNodeSetOrDefault(m_node));

            m_multiAddress = m_node.Address.MultiAddress;
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevel_Changed);

            // Any change to the status flags or to the motor name recomputes state, motion state
            // and label together.
            m_enabledField.ValueChanged.AddHandler(Invoke_UpdateProperties);
            m_inMotionField.ValueChanged.AddHandler(Invoke_UpdateProperties);
            m_eStopEnabledField.ValueChanged.AddHandler(Invoke_UpdateProperties);
            m_shutdownField.ValueChanged.AddHandler(Invoke_UpdateProperties);
            m_motorName.ValueChanged.AddHandler(Invoke_UpdateProperties);

            // This computes the initial values and assigns m_nodeLabel, which satisfies the
            // non-null annotation.
            UpdateProperties();
        }

        private void ActiveNodeChanged_Handler(object? sender, EventArgs args)
        {
            Active = m_node.Equals(m_networkTree.ActiveNode);
        }

        private void AccessLevel_Changed(object? sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AccessLevel));
        }

        protected void Invoke_UpdateProperties(object? sender, EventArgs args) => UpdateProperties();

        [MemberNotNull(nameof(m_nodeLabel))]
        protected void UpdateProperties()
        {
            UpdateNodeState();
            // The field's numeric value is converted to int and used as the enum's underlying
            // value.
            MotionState = (MotionStateEnum)(int)m_inMotionField.Value;
            // The address is padded to two digits. For example, address 3 with motor name X gives
            // "03: X".
            NodeLabel = String.Format("{0:00}: {1}", m_multiAddress, m_motorName.Value);
        }

        protected void UpdateNodeState()
        {
            var enabled = m_enabledField.Value != 0;
            var eStopEnabled = m_eStopEnabledField.Value != 0;

            // Shutdown takes precedence. On an EtherCAT node, blocked motion also counts as
            // ShutDown. For example, an EtherCAT node with MotionBlocked=1 and Enabled=1 is
            // ShutDown, not EStopAndEnabled.
            if (m_shutdownField.Value != 0 || (eStopEnabled && IsEtherCat))
            {
                NodeState = NodeStateEnum.ShutDown;
            }
            else if (eStopEnabled)
            {
                // On a non-EtherCAT node, blocked motion is reported together with the enabled
                // flag.
                NodeState = enabled ? NodeStateEnum.EStopAndEnabled : NodeStateEnum.EStopAndDisabled;
            }
            else
            {
                NodeState = enabled ? NodeStateEnum.Enabled : NodeStateEnum.Disabled;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Setting Active to false removes the three title handlers through the
                    // setter's unsubscribe branch.
                    Active = false;
                    m_networkTree.ActiveNodeChanged.RemoveHandler(ActiveNodeChanged_Handler);
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevel_Changed);
                    m_enabledField.ValueChanged.RemoveHandler(Invoke_UpdateProperties);
                    m_inMotionField.ValueChanged.RemoveHandler(Invoke_UpdateProperties);
                    m_eStopEnabledField.ValueChanged.RemoveHandler(Invoke_UpdateProperties);
                    m_shutdownField.ValueChanged.RemoveHandler(Invoke_UpdateProperties);
                    m_motorName.ValueChanged.RemoveHandler(Invoke_UpdateProperties);
                    // The relay command owned by this view model is disposed together with it.
                    SetActiveCommand.Dispose();
                }
            }
        }
    }
}
