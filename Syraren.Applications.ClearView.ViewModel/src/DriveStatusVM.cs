/*
 * Derives one drive state from a fixed set of bits in the node's operating state and alert
 * registers, then turns that state into the label text and colour names a status panel binds to.
 * Every watched field raises the same handler, which re-evaluates all of them in a strict priority
 * order and writes DriveState. The DriveState setter in turn refreshes the text and both colours,
 * so the four exposed values always change together. With a null node no fields are created, no
 * handlers are attached and all label values stay null; Dispose tolerates that case through
 * null-conditional calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// StatusPanel View Model for drive status.
    /// </summary>
    public class DriveStatusVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Nullable so that "no state yet" is distinct from every real state; UpdateLabel turns
        /// null into null text and colours.
        /// </summary>
        private DriveStates? m_driveState;
        private string m_driveStatusText;
        private string m_driveStatusBackColor;
        private string m_driveStatusTextColor;

        /// <summary>
        /// The first eight fields read bits of the operating state register and the last five read
        /// bits of the alert register. All thirteen feed the one priority check in
        /// DriveState_ValueChanged.
        /// </summary>
        private readonly IFieldVM m_hwFailureStatusField;
        private readonly IFieldVM m_disableStopStatusField;
        private readonly IFieldVM m_shutdownAccumStatusField;
        private readonly IFieldVM m_motionBlockStatusField;
        private readonly IFieldVM m_notReadyStatusField;
        private readonly IFieldVM m_disablingStatusField;
        private readonly IFieldVM m_disabledStatusField;
        private readonly IFieldVM m_enabledStatusField;
        private readonly IFieldVM m_estopAlertField;
        private readonly IFieldVM m_homeLockdownAlertField;
        private readonly IFieldVM m_limitLockdownAlertField;
        private readonly IFieldVM m_ioInvalidLockdownAlertField;
        private readonly IFieldVM m_mvBufOverrunLockdownAlertField;

        /// <summary>
        /// Empty constructor needed for XAML usage.
        /// Will fail where there is no active node (necessary for XAML parsing).
        /// </summary>
        public DriveStatusVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {}

        /// <summary>
        /// Its NodeID chooses the brake variants of the state and the E-Stop wording of the label.
        /// </summary>
        private readonly INode m_node;

        /// <summary>
        /// Status dictionary from DriveStatusParser interface.
        /// </summary>
        public IReadOnlyDictionary<DriveStates, string> DriveStateDictionary { get; } = new Dictionary<DriveStates, string>
        {
            { DriveStates.UnknownState, "???" },
            { DriveStates.Offline, "Offline" },
            { DriveStates.Disabled, "Disabled" },
            { DriveStates.Enabled, "Enabled" },
            { DriveStates.Shutdown, "Shutdown" },
            { DriveStates.NeedsFirmware, "FW?" },
            { DriveStates.Resetting, "Resetting" },
            { DriveStates.DemoMode, "Demo" },
            { DriveStates.Sending, "Receiving" },
            { DriveStates.ForcedDisable, "SW Disabled" },
            { DriveStates.EStopped, "Move Lock" },
            { DriveStates.MotionBlocked, "Mv Blocked" },
            { DriveStates.MotionPos, "Enabled" },
            { DriveStates.MotionNeg, "Enabled" },
            { DriveStates.DisabledMotionPos, "Disabled" },
            { DriveStates.DisabledMotionNeg, "Disabled" },
            { DriveStates.DisabledMotionBoth, "Disabled" },
            { DriveStates.MotionBoth, "Enabled" },
            { DriveStates.Controlled, "IO Control" },
            { DriveStates.EStopController, "IOCtrl/MvLock" },
            { DriveStates.ForcedEnable, "SW Enabled" },
            { DriveStates.HardwareFailure, "HW Failure" },
            { DriveStates.Unconnected, "Unconnected" },
            { DriveStates.Spinning, "Spinning" },
            { DriveStates.Lockdown, "Lockdown" },
            { DriveStates.DynamicBrake, "Dynamic Brake" },
            { DriveStates.EStopWithDynamicBrake, "Brake+MvLock" },
            { DriveStates.Enabling, "Enabling" },
            { DriveStates.Disabling, "Disabling" }
        };

        /// <summary>
        /// Constructor for custom FieldVMFactory use, such as testing.
        /// </summary>
        internal DriveStatusVM(INode node, IFieldVMFactory fieldVmFactory)
        {
            // The node is not checked for null; a null node produces a panel with no fields and a
            // null state.
            m_node = node;
            if (m_node is not null)
            {
                // Each field is looked up by its bit name within the parameter. The trailing null
                // is passed the same way for every field.
                m_hwFailureStatusField       = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.HwFailure),       null);
                m_disableStopStatusField     = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.InDisableStop),   null);
                m_shutdownAccumStatusField   = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.ShutdownState),   null);
                m_motionBlockStatusField     = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.MotionBlocked),   null);
                m_notReadyStatusField        = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.NotReady),        null);
                m_disabledStatusField        = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.Disabled),        null);
                m_enabledStatusField         = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.Enabled),         null);
                m_disablingStatusField       = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.Status1Rt, nameof(OpState.GoingDisabled),   null);

                // Alert register bits are named by string literals; each must match a field name
                // the factory knows for kParmAlertReg.
                m_estopAlertField              = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "EStopped",              null);
                m_homeLockdownAlertField       = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "HomeLimLockdown",        null);
                m_limitLockdownAlertField      = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "TravelLimLockdown",      null);
                m_ioInvalidLockdownAlertField  = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "IoInvalidInputsLkdn",    null);
                m_mvBufOverrunLockdownAlertField = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "FwMoveBufOverrunLockdown", null);

                // Every field, whether status or alert, gets the same handler, because any change
                // can alter which rule in the priority chain wins.
                m_hwFailureStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_disableStopStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_shutdownAccumStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_motionBlockStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_notReadyStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_disabledStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_enabledStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_disablingStatusField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_estopAlertField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_homeLockdownAlertField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_limitLockdownAlertField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_ioInvalidLockdownAlertField.ValueChanged.AddHandler(DriveState_ValueChanged);
                m_mvBufOverrunLockdownAlertField.ValueChanged.AddHandler(DriveState_ValueChanged);
                
                // Computes the first state right away instead of waiting for a field to change, so
                // the label is filled as soon as the object is built.
                DriveState_ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        /// <summary>
        /// Rules are checked from highest to lowest priority, and the first match sets DriveState
        /// and returns. Example: E-stop alert set together with a shutdown value of 3 gives
        /// EStopped or EStopWithDynamicBrake, never Shutdown or Lockdown.
        /// </summary>
        private void DriveState_ValueChanged(object sender, EventArgs e)
        {
            if (m_estopAlertField.ValueBool)
            {
                // The dynamic-brake variant needs the disable-stop bit set and any node other than
                // NODEID_IP; on that node the plain EStopped state is always used.
                DriveState = m_disableStopStatusField.ValueBool && m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP
                    ? DriveStates.EStopWithDynamicBrake
                    : DriveStates.EStopped;
                return;
            }

            // The shutdown branch is entered only when the field reads exactly 3; any other value,
            // including 1 or 2, falls through to the disabled and enabled checks.
            if (m_shutdownAccumStatusField.ValueUInt == 3u)
            {
                // Within shutdown, hardware failure outranks lockdown, and lockdown outranks plain
                // Shutdown.
                if (m_hwFailureStatusField.ValueBool)
                {
                    DriveState = DriveStates.HardwareFailure;
                    return;
                }

                // Any one of the four lockdown alert bits is enough for Lockdown.
                if (m_homeLockdownAlertField.ValueBool ||
                    m_limitLockdownAlertField.ValueBool ||
                    m_ioInvalidLockdownAlertField.ValueBool ||
                    m_mvBufOverrunLockdownAlertField.ValueBool)
                {
                    DriveState = DriveStates.Lockdown;
                    return;
                }

                DriveState = DriveStates.Shutdown;
                return;
            }

            if (m_disabledStatusField.ValueBool)
            {
                // The same brake rule as the E-stop branch: disable-stop set on a node other than
                // NODEID_IP gives DynamicBrake instead of Disabled.
                DriveState = m_disableStopStatusField.ValueBool && m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP
                    ? DriveStates.DynamicBrake
                    : DriveStates.Disabled;
                return;
            }

            // Disabling is reported only while both the going-disabled bit and the enabled bit are
            // set; going-disabled alone falls through.
            if (m_disablingStatusField.ValueBool && m_enabledStatusField.ValueBool)
            {
                DriveState = DriveStates.Disabling;
                return;
            }

            // This rule reads the state already stored. From any state except Enabled, NotReady
            // gives Enabling. Once Enabled is shown, NotReady alone no longer moves it back to
            // Enabling, so later rules decide instead.
            if (m_notReadyStatusField.ValueBool && DriveState != DriveStates.Enabled)
            {
                DriveState = DriveStates.Enabling;
                return;
            }

            // Motion blocked is checked only after every disable, shutdown and enabling rule has
            // failed.
            if (m_motionBlockStatusField.ValueBool)
            {
                DriveState = DriveStates.MotionBlocked;
                return;
            }

            // This fallback runs when no earlier rule matched, so a node with none of the watched
            // bits set reads as Enabled.
            DriveState = DriveStates.Enabled;
        }

        #region Properties

        /// <summary>
        /// DriveState text displayed for the BaseStatusPanel DriveState grouping.
        /// </summary>
        public DriveStates? DriveState
        {
            get => m_driveState;
            private set
            {
                // UpdateLabel runs even when SetProperty finds an equal value. The text and
                // colours are derived from DriveState alone, so repeating it leaves them
                // unchanged.
                SetProperty(ref m_driveState, value);
                UpdateLabel();
            }
        }

        private void UpdateLabel()
        {
            // A null node or null state clears all three label values, so the view shows no status
            // instead of stale text.
            if (m_node is null || DriveState is null)
            {
                DriveStatusBackColor = null;
                DriveStatusTextColor = null;
                DriveStatusText = null;
                return;
            }

            // Only the EC, IP-native and IP drives replace the E-stop wording; the hub and every
            // other node use the dictionary text as it is.
            if (m_node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC || m_node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE ||
                m_node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP)
            {
                // Three E-stop states get IP-specific text, and every other state falls back to
                // the shared dictionary.
                DriveStatusText = DriveState switch
                {
                    DriveStates.EStopped => "E-Stop",
                    DriveStates.EStopController => "IOCtrl/E-Stop",
                    DriveStates.EStopWithDynamicBrake => "Brake+E-Stop",
                    _ => DriveStateDictionary[DriveState.Value]
                };
            }
            else
            {
                // The indexer throws KeyNotFoundException for a state missing from
                // DriveStateDictionary, so every state this class can assign needs an entry.
                DriveStatusText = DriveStateDictionary[DriveState.Value];
            }

            (string textColor, string backColor) = DriveStateToLabelColors(DriveState.Value);
            // Text colour is set before back colour, and each raises its own property change
            // through SetProperty.
            DriveStatusTextColor = textColor;
            DriveStatusBackColor = backColor;
        }

        /// <summary>
        /// Defines the ForeGround and Background color strings to use for labels that represent the DriveState enumeration.
        /// </summary>
        /// <param name="state">The driveState to be colored.</param>
        /// <returns>A tuple where the first element is the ForeGround display color and the second element is the Background display color</returns>
        private static (string textColor, string backColor) DriveStateToLabelColors(DriveStates state)
        {
            // Returns WPF colour names as strings. States not listed, for example HardwareFailure,
            // Lockdown, DynamicBrake and EStopWithDynamicBrake, fall to the default case and get
            // ("Black", "Magenta").
            return state switch
            {
                DriveStates.Enabling or
                DriveStates.Disabling => ("Black", "Cyan"),

                DriveStates.Enabled or
                DriveStates.MotionPos or
                DriveStates.MotionNeg or
                DriveStates.MotionBoth => ("Black", "LimeGreen"),

                DriveStates.Disabled or
                DriveStates.Resetting or
                DriveStates.Sending or
                DriveStates.ForcedDisable or
                DriveStates.DisabledMotionPos or
                DriveStates.DisabledMotionNeg or
                DriveStates.DisabledMotionBoth => ("Black", "Yellow"),

                DriveStates.Offline => ("Black", "Gray"),
                DriveStates.Shutdown => ("White", "Red"),

                DriveStates.EStopped or
                DriveStates.MotionBlocked or
                DriveStates.Controlled or
                DriveStates.EStopController => ("Yellow", "Red"),

                _ => ("Black", "Magenta")
            };
        }

        /// <summary>
        /// Drive State label
        /// </summary>
        public string DriveStatusText
        {
            get => m_driveStatusText;
            // Unlike the two colour properties, this setter is public, so outside code can
            // overwrite the text until the next UpdateLabel call replaces it.
            set => SetProperty(ref m_driveStatusText, value);
        }

        /// <summary>
        /// DriveState text color name for use by the std label
        /// </summary>
        public string DriveStatusTextColor
        {
            get => m_driveStatusTextColor;
            private set => SetProperty(ref m_driveStatusTextColor, value);
        }

        /// <summary>
        /// DriveState back color name for use by the std label
        /// </summary>
        public string DriveStatusBackColor
        {
            get => m_driveStatusBackColor;
            private set => SetProperty(ref m_driveStatusBackColor, value);
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Set on the first Dispose, so later calls do nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Unsubscribes from bound events and bindings.
        /// </summary>
        /// <param name="disposing">Whether to dispose of managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Handlers are removed before the fields are disposed, so a field cannot call
                    // DriveState_ValueChanged while it is being torn down. The null-conditional
                    // calls cover the null-node case, where no fields were created.
                    m_hwFailureStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_disableStopStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_shutdownAccumStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_motionBlockStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_notReadyStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_disabledStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_enabledStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_disablingStatusField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_estopAlertField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_homeLockdownAlertField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_limitLockdownAlertField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_ioInvalidLockdownAlertField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);
                    m_mvBufOverrunLockdownAlertField?.ValueChanged.RemoveHandler(DriveState_ValueChanged);

                    // Each field came from the factory in the constructor and is disposed only
                    // here.
                    m_hwFailureStatusField?.Dispose();
                    m_disableStopStatusField?.Dispose();
                    m_shutdownAccumStatusField?.Dispose();
                    m_motionBlockStatusField?.Dispose();
                    m_notReadyStatusField?.Dispose();
                    m_disabledStatusField?.Dispose();
                    m_enabledStatusField?.Dispose();
                    m_disablingStatusField?.Dispose();
                    m_estopAlertField?.Dispose();
                    m_homeLockdownAlertField?.Dispose();
                    m_limitLockdownAlertField?.Dispose();
                    m_ioInvalidLockdownAlertField?.Dispose();
                    m_mvBufOverrunLockdownAlertField?.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Dispose(bool)"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
