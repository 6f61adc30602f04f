/*
 * Offers manual control of a drive's I/O: input-stimulus fields for the limit switches, home
 * sensor and interlock, optional input override fields, and two general-purpose outputs. The
 * constructor rejects a null node, checks firmware for one node kind, creates the field view
 * models, looks up the two output points and subscribes to I/O and access-level changes. The
 * output properties convert between the brake-control enum and raw point values and write straight
 * to the points. Dispose removes the handlers and disposes the six field view models.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EtherIoManualControlVM : CommunityToolkit.Mvvm.ComponentModel.ObservableObject,
        IRebindToActiveNode,
        IDisposable
    {
        /// <summary>
        /// Output A holds GPO_OFFSET minus the enum's integer, and the same subtraction converts in
        /// both directions.
        /// </summary>
        private const int GPO_OFFSET = 4;

        private readonly INodeAccessLevel m_accessLevel;

        /// <summary>
        /// May be null when the node has no I/O control, so every use goes through ?. or a null
        /// check.
        /// </summary>
        private readonly IIoControl m_brakeControl;
        /// <summary>
        /// Each stays null when the I/O control is missing or lacks the IoA3 or IoA4 point.
        /// </summary>
        private readonly IIoPoint m_outputA, m_outputB;

        private bool m_disposed;

        public EtherIoManualControlVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
        }

        public EtherIoManualControlVM(INode node, IFieldVMFactory fieldVMFactory)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // MiM fw 9475+ is required for the input stim option
            if (node.NodeID == cliNodeIds.NODEID_EC)
            {
                // Also fails when the parameter is missing or is not a firmware-version parameter,
                // not only when the version is too low; other node IDs skip this check entirely.
                if (!node.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase param) ||
                    !(param is IFirmwareVersionParam firmwareParam && firmwareParam.Complete >= 9475U))
                {
                    throw new NotSupportedException("Firmware is too old to use input stim.");
                }
            }

            // All four inputs share one stimulus-modes parameter, and the string picks the field
            // within it.
            NegLimSwitch = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "NegLimSwitchSrc");
            PosLimSwitch = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "PosLimSwitchSrc");
            HomeSensor = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "HomeSensorSrc");
            Interlock = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "InterlockSrc");
            (_, InputAOverride) = fieldVMFactory.TryCreate(node, ParameterKeys.InputStim, "InA Override");
            (_, InputBOverride) = fieldVMFactory.TryCreate(node, ParameterKeys.InputStim, "InB Override");

            m_brakeControl = node.IoControl;
            m_brakeControl?.IoControlChanged.AddHandler(Control_BrakeControlChanged);
            // The boolean result of TryGetIoPoint is ignored; a missing point leaves the field
            // null, which the output properties handle.
            m_brakeControl?.TryGetIoPoint(IoPointName.Brake0, out m_outputA);
            m_brakeControl?.TryGetIoPoint(IoPointName.Brake1, out m_outputB);

            // Unlike the I/O control, the access level is used without null checks, so the node
            // must supply one.
            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP_NATIVE
        };

        /// <summary>
        /// An access change can alter all three flags, so each one is announced again.
        /// </summary>
        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasTuneAccess));
            OnPropertyChanged(nameof(HasFullAccess));
            OnPropertyChanged(nameof(OutputsAvailable));
        }

        public bool HasTuneAccess => m_accessLevel.Current >= cliNodeAccessLevel.TUNE;

        public bool HasFullAccess => m_accessLevel.Current >= cliNodeAccessLevel.FULL;

        public IFieldVM NegLimSwitch { get; }

        public IFieldVM PosLimSwitch { get; }

        public IFieldVM HomeSensor { get; }

        public IFieldVM Interlock { get; }

        public IFieldVM InputAOverride { get; }

        public IFieldVM InputBOverride { get; }

        /// <summary>
        /// False when the node has no I/O control.
        /// </summary>
        public bool OutputsAvailable => m_brakeControl?.Available ?? false;

        /// <summary>
        /// The event does not say which point changed, so both outputs are refreshed.
        /// </summary>
        private void Control_BrakeControlChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(OutputA));
            OnPropertyChanged(nameof(OutputB));
        }

        public cliIBrakeControl._BrakeControls OutputA
        {
            get
            {
                // For example, a raw value of 1 gives 4 - 1 = 3, which is returned only if the
                // enum defines 3; a null point or an undefined number yields Undefined.
                int? brakeCode = GPO_OFFSET - (int?) m_outputA?.Value;
                return brakeCode.HasValue && Enum.IsDefined(typeof(cliIBrakeControl._BrakeControls), brakeCode.Value)
                ? (cliIBrakeControl._BrakeControls) brakeCode
                : cliIBrakeControl._BrakeControls.Undefined;
            }
            set
            {
                // For example, an enum value of 5 would give -1, which is rejected. A write also
                // needs the point to be present and the value to differ, so setting the same value
                // raises no notification.
                int convVal = GPO_OFFSET - (int) value;
                if (convVal >= 0 && m_outputA is { } && (uint)convVal != m_outputA.Value)
                {
                    m_outputA.Value = (uint)convVal;
                    OnPropertyChanged();
                }
            }
        }

        public cliIBrakeControl._BrakeControls OutputB
        {
            get
            {
                // Output B uses the raw point value directly, with no offset.
                int? brakeCode = (int?) m_outputB?.Value;
                return brakeCode.HasValue && Enum.IsDefined(typeof(cliIBrakeControl._BrakeControls), brakeCode.Value)
                    ? (cliIBrakeControl._BrakeControls) brakeCode
                    : cliIBrakeControl._BrakeControls.Undefined;
            }
            set
            {
                // Writes and notifies only when the point exists and the new value differs from
                // the current one.
                if (m_outputB is {} && (uint)value != m_outputB.Value)
                {
                    m_outputB.Value = (uint)value;
                    OnPropertyChanged();
                }
            }
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe from events...

                    // Subscribed in constructor
                    m_brakeControl?.IoControlChanged.RemoveHandler(Control_BrakeControlChanged);
                    // No null check is made here, matching the constructor's unchecked use of the
                    // access level.
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

                    // Dispose of fields
                    NegLimSwitch.Dispose();
                    PosLimSwitch.Dispose();
                    HomeSensor.Dispose();
                    Interlock.Dispose();
                    InputAOverride.Dispose();
                    InputBOverride.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
