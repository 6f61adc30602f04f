/*
 * Works out, for motor nodes, whether the global torque limit is being overridden by another
 * configured limit, and whether the user's access level allows editing. For three node kinds, the
 * constructor builds field and parameter view models for the directional, homing and foldback
 * limits and their status bits. It attaches one shared handler to all of them and computes the
 * override flag once. After that, every value change recomputes the flag through the static
 * GlobalTorqueLimitOverridden. For any other node kind, those members stay null and only
 * access-level tracking is active. Dispose removes every handler before disposing the child view
 * models.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// The view model for the torque limit control.
    /// This control is the shared control used across numerous windows
    /// that interact with the global torque limit.
    /// </summary>
    public class TorqueLimitControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Standard formattings allowed for numbers/torque limits.
        /// </summary>
        private const string FORMAT_ONE_DECIMAL_PLACE = "{0:F1}";

        /// <summary>
        /// Constructor for the view model.
        /// </summary>
        public TorqueLimitControlVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode,
                   ParamVMFactory.Instance,
                   FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Constructor for the view model.
        /// </summary>
        /// <param name="node">The node that is active to be supporting the view model.</param>
        /// <param name="paramVmFactory">Parameter factory used to create internal parameter view models.</param>
        /// <param name="fieldVmFactory">Field factory used to create internal field view models.</param>
        public TorqueLimitControlVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // The parameterless constructor passes the network tree's active node, so a null
            // active node is rejected here too.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The access-level object is kept so that ControlEnabled can read its Current value on
            // every get and Dispose can remove the handler.
            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            // Both drive flags are fixed at construction from the node ID. IsIpDrive also switches
            // ControlEnabled's required level and the rule used in GlobalTorqueLimitOverridden.
            IsEtherDrive = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC ||
                           node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE;
            IsIpDrive = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP;

            // Only these three node IDs get torque view models. For any other node, every torque
            // property and private field below stays null, TorqueLimitOverrideActive stays false,
            // and no value handler is attached.
            if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP ||
                node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_CS ||
                node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_CP)
            {
                // These three bit fields supply the boolean inputs of GlobalTorqueLimitOverridden.
                // The two read from OutputRegister gate the positive and negative limits on non-IP
                // drives, and the real-time status Homing bit switches on the homing comparison.
                m_positiveTorqueField = fieldVmFactory.Create(
                    node,
                    sFndCLIWrapper.ParameterKeys.OutputRegister,
                    "StartPosTrqFldBk");
                m_negativeTorqueField = fieldVmFactory.Create(
                    node,
                    sFndCLIWrapper.ParameterKeys.OutputRegister,
                    "StartNegTrqFldBk");
                m_homingField = fieldVmFactory.Create(
                    node,
                    sFndCLIWrapper.ParameterKeys.Status1Rt,
                    "Homing");

                // Only Item2, the created view model, is kept from each TryCreate tuple. The
                // AddHandler calls below dereference every result, so each must be non-null for
                // this node.
                var result = paramVmFactory.TryCreate(node,
                    sFndCLIWrapper.ParameterKeys.HomingTorqueLimit,
                    ParamNameFormat.DisplayLong);
                m_homingTorqueLimit = result.Item2;

                // The overall limit is formatted with one decimal place and labelled with
                // LabelNameTorqueLimit, which is empty unless it is set before construction.
                result = paramVmFactory.TryCreate(node,
                    sFndCLIWrapper.ParameterKeys.TorqueLimit,
                    ParamNameFormat.DisplayLong,
                    FORMAT_ONE_DECIMAL_PLACE,
                    LabelNameTorqueLimit);
                TorqueLimit = result.Item2;

                // for IP drives, we need to display HW Limit
                if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP)
                {
                    // IP drives read their directional limits from the CS_NEG_TORQ_LIMIT and
                    // CS_POS_TORQ_LIMIT keys, while the other two node kinds use CS_NEG_TORQUE_LIM
                    // and CS_POS_TORQUE_LIM. Both branches fill the same two properties.
                    result = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.CS_NEG_TORQ_LIMIT, ParamNameFormat.DisplayLong);
                    NegTorqueLimit = result.Item2;
                    result = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.TRQ_LIMIT_Positive, ParamNameFormat.DisplayLong);
                    PosTorqueLimit = result.Item2;
                }
                else
                {
                    result = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.CS_NEG_TORQ_LIMIT, ParamNameFormat.DisplayLong);
                    NegTorqueLimit = result.Item2;
                    result = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.TRQ_LIMIT_Positive, ParamNameFormat.DisplayLong);
                    PosTorqueLimit = result.Item2;
                }

                // This FoldbackMoveDone bit becomes the foldbackActive input, which only affects
                // the result on IP drives.
                var foldbackEnabled = fieldVmFactory.TryCreate(
                    node,
                    sFndCLIWrapper.ParameterKeys.ConfigApp,
                    "FoldbackMoveDone").Item2;

                FoldbackEnabled = foldbackEnabled;

                // The foldback value is parsed only in the IP branch of
                // GlobalTorqueLimitOverridden. On the other node kinds its changes still trigger a
                // recompute, but cannot change the result.
                result = paramVmFactory.TryCreate(node,
                     sFndCLIWrapper.ParameterKeys.TorqueFoldback,
                     ParamNameFormat.DisplayLong);
                Foldback = result.Item2;

                // All nine inputs share one handler, and that handler ignores the sender and reads
                // every current value. A change to any limit, bit or homing value therefore
                // produces the same result however the changes are ordered.
                PosTorqueLimit.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                NegTorqueLimit.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                m_homingField.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                TorqueLimit.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                Foldback.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                FoldbackEnabled.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                m_homingTorqueLimit.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                m_positiveTorqueField.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
                m_negativeTorqueField.ValueChanged.AddHandler(TorqueLimit_ValueChanged);

                // The flag is computed once here so that it is correct before any ValueChanged
                // event fires. The arguments must follow the static method's parameter order,
                // which interleaves bool and string inputs.
                TorqueLimitOverrideActive = GlobalTorqueLimitOverridden(
                    m_positiveTorqueField.ValueBool,
                    m_negativeTorqueField.ValueBool,
                    PosTorqueLimit.Value,
                    NegTorqueLimit.Value,
                    m_homingField.ValueBool,
                    TorqueLimit.Value,
                    m_homingTorqueLimit.Value,
                    FoldbackEnabled.ValueBool,
                    Foldback.Value,
                    IsIpDrive
                );
            }
        }

        /// <inheritdoc cref="IRebindToActiveNode.AllowedNodes" />
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        /// <summary>
        /// Handler that reports when the overall torque limit is overridden,
        /// which means what is shown here may not represent the torque entered.
        /// </summary>
        private void TorqueLimit_ValueChanged(object sender, EventArgs e)
        {
            // This recomputes from the full current state. SetProperty raises PropertyChanged only
            // when the result actually flips, so repeated changes that keep the same outcome stay
            // silent.
            TorqueLimitOverrideActive = GlobalTorqueLimitOverridden(
                m_positiveTorqueField.ValueBool,
                m_negativeTorqueField.ValueBool,
                PosTorqueLimit.Value,
                NegTorqueLimit.Value,
                m_homingField.ValueBool,
                TorqueLimit.Value,
                m_homingTorqueLimit.Value,
                FoldbackEnabled.ValueBool,
                Foldback.Value,
                IsIpDrive
            );
        }

        /// <summary>
        /// Handler for monitoring the access level.
        /// </summary>
        /// <remarks>
        /// When the access changes, the object must have a property changed
        /// event to trigger the object to handle changing its controls to
        /// read only mode for changes.
        /// </remarks>
        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            // ControlEnabled is computed on each read rather than stored, so raising its change
            // notification is all bindings need in order to re-evaluate it against the new access
            // level.
            OnPropertyChanged(nameof(ControlEnabled));
        }

        /// <summary>
        /// Indicates whether the access level is high enough that the
        /// overall torque and node allows the control of the parameters.
        /// </summary>
        /// <remarks>
        /// IP Hub drives have a slightly different access level flow so
        /// their access level enum will be different.
        /// </remarks>
        public bool ControlEnabled => m_accessLevel.Current >= (IsIpDrive ? sFndCLIWrapper.cliNodeAccessLevel.FACTORY : sFndCLIWrapper.cliNodeAccessLevel.FULL);

        /// <summary>
        /// The field that indicates if Foldback is active.
        /// </summary>
        public IFieldVM FoldbackEnabled { get; }

        /// <summary>
        /// The parameter that indicates the position for Foldback.
        /// </summary>
        public IParameterVM Foldback { get; }

        /// <summary>
        /// The parameter that defines the configured positive torque limit.
        /// </summary>
        public IParameterVM PosTorqueLimit { get; private set; }

        /// <summary>
        /// The parameter that defines the configured negative torque limit.
        /// </summary>
        public IParameterVM NegTorqueLimit { get; private set; }

        /// <summary>
        /// The parameter that defines the configured overall torque limit.
        /// </summary>
        public IParameterVM TorqueLimit { get; private set; }

        /// <summary>
        /// True if the version is on an EtherNET drive, False otherwise.
        /// </summary>
        public bool IsEtherDrive { get; }

        /// <summary>
        /// True if the node is for an IP drive, False otherwise.
        /// </summary>
        public bool IsIpDrive { get; }

        // backing field for the torque limit override flag
        private bool m_torqueLimitOverrideActive;

        /// <summary>
        /// Flag that indicates whether the global torque limit is in effect or
        /// the configured positive and negative torque limits come into play.
        /// </summary>
        public bool TorqueLimitOverrideActive
        {
            // Only the constructor and TorqueLimit_ValueChanged write this flag, through the
            // private setter.
            get => m_torqueLimitOverrideActive;
            // for the sake of colors and use, view model exposes torque limit state
            private set => SetProperty(ref m_torqueLimitOverrideActive, value);
        }

        /// <summary>
        /// Static determination of if the configured torque limit is overridden by
        /// the global torque limit.
        /// </summary>
        /// <param name="positiveTorqueLimitActive">True if the start with positive direction torque limit is active, False otherwise.</param>
        /// <param name="negativeTorqueLimitActive">True if start a move with a negative direction torque limit is actrive, False otherwise.</param>
        /// <param name="positiveTorqueLimit">The configured value for the positive torque limit.</param>
        /// <param name="negativeTorqueLimit">The configured value for the negative torque limit.</param>
        /// <param name="activelyHoming">True if the drive is actively homing to a hardstop, which causes the homing torque limit to come into play.</param>
        /// <param name="globalTorqueLimit">The configured value for hte global torque limit.</param>
        /// <param name="homingTorqueLimit">The configured value for the torque used when homing.</param>
        /// <param name="foldbackActive">True if the foldback torque limit is active, False otherwise.</param>
        /// <param name="foldbackTorqueLimit">The configured value for the foldback torque limit.</param>
        /// <param name="isIpDrive">True if the drive is an IP drive.</param>
        /// <returns>True if global torque override is active, False otherwise.</returns>
        internal static bool GlobalTorqueLimitOverridden(
            bool positiveTorqueLimitActive,
            bool negativeTorqueLimitActive,
            string positiveTorqueLimit,
            string negativeTorqueLimit,
            bool activelyHoming,
            string globalTorqueLimit,
            string homingTorqueLimit,
            bool foldbackActive,
            string foldbackTorqueLimit,
            bool isIpDrive)
        {
            // Parsing uses the invariant culture, so text such as "12.5" reads the same under any
            // UI locale. A string that fails to parse leaves 0 in the out variable, and that 0
            // then takes part in the comparisons below like any real value.
            _ = double.TryParse(globalTorqueLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out double globalLimit); // Cannot parse is a pass through
            _ = double.TryParse(positiveTorqueLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out double posLimit);
            _ = double.TryParse(negativeTorqueLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out double negLimit);

            // IP drives compare both directional limits against the global limit without checking
            // any direction bit. For example, global "100", positive "80" and negative "100"
            // returns true because 80 < 100.
            if (isIpDrive)
            {
                // Foldback is parsed only here because the non-IP rule never looks at it, and it
                // counts only while the foldback bit is set.
                _ = double.TryParse(foldbackTorqueLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out double foldback);

                // The homing test compares the raw strings, not the parsed numbers, so it is true
                // whenever the drive is homing and the two texts differ in any character.
                return posLimit < globalLimit
                    || negLimit < globalLimit
                    || (foldback < globalLimit && foldbackActive)
                    || (activelyHoming && globalTorqueLimit != homingTorqueLimit);
            }

            // On the other node kinds, each directional limit counts only while its own direction
            // bit is set. For example, global "100", positive "80" with positiveTorqueLimitActive
            // false and no homing returns false.
            return (posLimit < globalLimit && positiveTorqueLimitActive)
                || (negLimit < globalLimit && negativeTorqueLimitActive)
                || (activelyHoming && globalTorqueLimit != homingTorqueLimit);
        }

        /// <summary> Dispose resources </summary>
        protected virtual void Dispose(bool disposing)
        {
            // m_disposed turns every Dispose call after the first into a no-op.
            if (!m_disposed)
            {
                // unsubscribe from events
                if (disposing)
                {
                    // Handlers are removed before any view model is disposed, so no recompute runs
                    // against a disposed input. The null-conditional calls cover node kinds for
                    // which these members were never created.
                    PosTorqueLimit?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    NegTorqueLimit?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    m_homingField?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    TorqueLimit?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    m_homingTorqueLimit?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    // The access-level subscription is the one made for every node kind, so it is
                    // removed even when all torque members are null.
                    m_accessLevel?.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    Foldback?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    FoldbackEnabled?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    m_positiveTorqueField?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
                    m_negativeTorqueField?.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);

                    // cascade disposing to memeber objects
                    PosTorqueLimit?.Dispose();
                    NegTorqueLimit?.Dispose();
                    m_homingField?.Dispose();
                    m_homingTorqueLimit?.Dispose();
                    TorqueLimit?.Dispose();
                    Foldback?.Dispose();
                    FoldbackEnabled?.Dispose();
                    m_positiveTorqueField?.Dispose();
                    m_negativeTorqueField?.Dispose();
                }

                // set state to disposed for any subsequent calls
                m_disposed = true;
            }
        }

        /// <inheritdoc cref="IDisposable.Dispose()" />
        public void Dispose()
        {
            // relinquish resources/threads/closing connection here
            // do not change this code, add cleanup code above in Dispose(bool disposing)
            Dispose(true);
            // Cleanup has already run through Dispose(true), so finalization is suppressed for
            // this instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Flag used to know if we need to dispose of resources.
        /// </summary>
        private bool m_disposed;

        // accessor for all control access levels
        private readonly INodeAccessLevel m_accessLevel;

        // backing fields for bit levels
        private readonly IFieldVM m_positiveTorqueField;
        /// <summary>
        /// The direction bits and the homing inputs are kept only for the override calculation and
        /// for disposal, and they stay null outside the three node kinds handled in the
        /// constructor.
        /// </summary>
        private readonly IFieldVM m_negativeTorqueField;
        private readonly IFieldVM m_homingField;
        /// <summary>
        /// While the homing bit is set, this value is compared as text against the global limit.
        /// </summary>
        private readonly IParameterVM m_homingTorqueLimit;

        // label used when creating the torque limit parameter
        internal static string LabelNameTorqueLimit = string.Empty;
    }
}
