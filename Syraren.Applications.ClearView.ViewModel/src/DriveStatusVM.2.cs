/*
 * Derives one drive state for a node from six alert group status fields and five alert register
 * fields, then turns that state into a label text with foreground and background color names. When
 * a node is given, the constructor creates all eleven field view models and routes each field's
 * ValueChanged to UpdateDriveState, then runs it once. UpdateDriveState checks conditions in a
 * fixed priority: E-stop first, then the shutdown accumulator, then disabled versus enabled.
 * Assigning DriveState calls UpdateLabel, which takes the text from DriveStateDictionary (with
 * E-stop wording on EtherCAT nodes) and the colors from DriveStateToLabelColors. With a null node
 * no fields are created, and DriveState and the label properties stay null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class DriveStatusVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Binds to the application's currently active node and the shared field factory.
        /// </summary>
        public DriveStatusVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// UpdateLabel reads this dictionary through its indexer, which throws for a missing key;
        /// every state that UpdateDriveState can assign has an entry. Several motion and disabled
        /// variants share the same text.
        /// </summary>
        public IReadOnlyDictionary<DriveStates, string> DriveStateDictionary { get; } =
            new Dictionary<DriveStates, string>
            {
                { DriveStates.UNKNOWN_STATE, "???" },
                { DriveStates.OFFLINE, "Offline" },
                { DriveStates.DISABLED, "Disabled" },
                { DriveStates.ENABLED, "Enabled" },
                { DriveStates.SHUTDOWN, "Shutdown" },
                { DriveStates.NEEDS_FIRMWARE, "FW?" },
                { DriveStates.RESETTING, "Resetting" },
                { DriveStates.IS_DEMO, "Demo" },
                { DriveStates.SENDING_STATE, "Receiving" },
                { DriveStates.FORCED_DISABLE, "SW Disabled" },
                { DriveStates.ESTOPPED, "Move Lock" },
                { DriveStates.MOTION_BLOCKED, "Mv Blocked" },
                { DriveStates.MOTION_POS, "Enabled" },
                { DriveStates.MOTION_NEG, "Enabled" },
                { DriveStates.DISABLED_MOTION_POS, "Disabled" },
                { DriveStates.DISABLED_MOTION_NEG, "Disabled" },
                { DriveStates.DISABLED_MOTION_BOTH, "Disabled" },
                { DriveStates.MOTION_BOTH, "Enabled" },
                { DriveStates.CONTROLLED, "IO Control" },
                { DriveStates.ESTOP_CONTROLLED, "IOCtrl/MvLock" },
                { DriveStates.FORCED_ENABLED, "SW Enabled" },
                { DriveStates.HW_FAILURE, "HW Failure" },
                { DriveStates.UNCONNECTED, "Unconnected" },
                { DriveStates.SPINNING, "Spinning" },
                { DriveStates.LOCKDOWN, "Lockdown" },
                { DriveStates.DYNAMIC_BREAK, "Dynamic Brake" },
                { DriveStates.ESTOP_DYNAMIC_BREAK, "Brake+MvLock" },
                { DriveStates.ENABLING, "Enabling" },
            };

        /// <summary>
        /// A null node is accepted; in that case every field stays null and UpdateDriveState is
        /// never subscribed or run.
        /// </summary>
        internal DriveStatusVM(INode node, IFieldVMFactory fieldViewModelFactory)
        {
            m_node = node;

            if (node != null)
            {
                // Create fields
                m_hwFailureStatusField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_GROUP_STATUS, $"HwFailure");
                // The first six fields are named bit fields of the alert group status parameter;
                // the next five come from the alert register.
                m_disableStopStatusField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_GROUP_STATUS, $"InDisableStop");
                m_shutdownAccumStatusField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_GROUP_STATUS, $"ShutdownState");
                m_motionBlockStatusField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_GROUP_STATUS, $"MotionBlocked");
                m_notReadyStatusField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_GROUP_STATUS, $"NotReady");
                m_disabledStatusField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_GROUP_STATUS, $"Disabled");

                // E-stop and the lockdown alerts come from the alert register rather than the
                // status group.
                m_estopAlertField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_REGISTER, $"EStopped");
                m_homeLockdownAlertField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_REGISTER, $"HomeLimLockdown");
                m_limitLockdownAlertField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_REGISTER, $"TravelLimLockdown");
                m_ioInvalidLockdownAlertField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_REGISTER, $"IoInvalidInputsLkdn");
                m_mvBufOverrunLockdownAlertField = fieldViewModelFactory.Create(node, ParameterKeys.ALERT_REGISTER, $"FwMoveBufOverrunLockdown");

                // Hook up the Events
                m_hwFailureStatusField.ValueChanged.AddHandler(UpdateDriveState);
                // Every field notifies the same handler, so any single change re-derives the state
                // from all eleven current values.
                m_disableStopStatusField.ValueChanged.AddHandler(UpdateDriveState);
                m_shutdownAccumStatusField.ValueChanged.AddHandler(UpdateDriveState);
                m_motionBlockStatusField.ValueChanged.AddHandler(UpdateDriveState);
                m_notReadyStatusField.ValueChanged.AddHandler(UpdateDriveState);
                m_disabledStatusField.ValueChanged.AddHandler(UpdateDriveState);

                m_estopAlertField.ValueChanged.AddHandler(UpdateDriveState);
                m_homeLockdownAlertField.ValueChanged.AddHandler(UpdateDriveState);
                m_limitLockdownAlertField.ValueChanged.AddHandler(UpdateDriveState);
                m_ioInvalidLockdownAlertField.ValueChanged.AddHandler(UpdateDriveState);
                m_mvBufOverrunLockdownAlertField.ValueChanged.AddHandler(UpdateDriveState);

                // The initial evaluation sets DriveState and the label before any field changes.
                UpdateDriveState(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each branch assigns exactly one state and returns or ends, so an earlier condition masks
        /// later ones; for example, an active E-stop hides a shutdown or a hardware failure.
        /// </summary>
        private void UpdateDriveState(object? sender, EventArgs e)
        {
            // Check E-Stop condition
            if (m_estopAlertField.ValueBool)
            {
                // If disable-stop is also set, the result is the brake-plus-E-stop state;
                // otherwise it is plain ESTOPPED.
                if (m_disableStopStatusField.ValueBool)
                {
                    DriveState = DriveStates.ESTOP_DYNAMIC_BREAK;
                }
                else
                {
                    DriveState = DriveStates.ESTOPPED;
                }

                return;
            }

            // Check Accumulator
            if (m_shutdownAccumStatusField.ValueUInt == 3)
            {
                // Reached only when the shutdown accumulator field reads exactly 3; any other
                // value falls through to the enabled and disabled checks. Within this branch a
                // hardware failure outranks the lockdown alerts, and those outrank plain shutdown.
                if (m_hwFailureStatusField.ValueBool)
                {
                    DriveState = DriveStates.HW_FAILURE;
                }
                else if (m_homeLockdownAlertField.ValueBool || m_limitLockdownAlertField.ValueBool || m_ioInvalidLockdownAlertField.ValueBool || m_mvBufOverrunLockdownAlertField.ValueBool)
                {
                    // Any one of the four lockdown alerts is enough.
                    DriveState = DriveStates.LOCKDOWN;
                }
                else
                {
                    DriveState = DriveStates.SHUTDOWN;
                }

                return;
            }

            // No E-Stop and no Accumulator, so just derive from remaining info
            if (m_disabledStatusField.ValueBool)
            {
                // A disabled drive with disable-stop set is shown as dynamic brake.
                if (m_disableStopStatusField.ValueBool)
                {
                    DriveState = DriveStates.DYNAMIC_BREAK;
                }
                else
                {
                    DriveState = DriveStates.DISABLED;
                }
            }
            else
            {
                // Drive is enabled
                if (m_notReadyStatusField.ValueBool && (DriveState != DriveStates.ENABLED))
                {
                    // ENABLING depends on the previous state. Example: the state is DISABLED, then
                    // Disabled clears while NotReady is set, giving ENABLING. Once NotReady
                    // clears, the state becomes ENABLED. If NotReady is then set again, the state
                    // stays ENABLED, or MOTION_BLOCKED if motion is blocked.
                    DriveState = DriveStates.ENABLING;
                }
                else
                {
                    // Motion blocked outranks plain ENABLED only while the drive is enabled and
                    // not in the ENABLING case.
                    if (m_motionBlockStatusField.ValueBool)
                    {
                        DriveState = DriveStates.MOTION_BLOCKED;
                    }
                    else
                    {
                        DriveState = DriveStates.ENABLED;
                    }
                }
            }
        }

        #region DriveState
        /// <summary>
        /// Null until the first evaluation, and it stays null when there is no node.
        /// </summary>
        private DriveStates? m_driveState;

        public DriveStates? DriveState
        {
            get => m_driveState;
            private set
            {
                // UpdateLabel runs on every assignment, including one that sets the same value
                // again.
                SetProperty(ref m_driveState, value);
                UpdateLabel();
            }
        }

        private void UpdateLabel()
        {
            // With no node or no state yet, the text and both colors are cleared.
            if ((m_node == null) || !DriveState.HasValue)
            {
                DriveStatusBackColor = null;
                // The chained assignment sets both the text and its color to null.
                DriveStatusText = DriveStatusTextColor = null;
                return;
            }

            // For EtherCAT nodes, three E-stop states read "E-Stop" instead of the dictionary's
            // "Move Lock" wording; every other state uses the dictionary.
            if (m_node.IsEtherCat)
            {
                DriveStatusText = DriveState switch
                {
                    DriveStates.ESTOPPED => "E-Stop",
                    DriveStates.ESTOP_CONTROLLED => "IOCtrl/E-Stop",
                    DriveStates.ESTOP_DYNAMIC_BREAK => "Brake+E-Stop",
                    _ => DriveStateDictionary[DriveState.Value],
                };
            }
            else
            {
                DriveStatusText = DriveStateDictionary[DriveState.Value];
            }

            (var fgColor, var bgColor) = DriveStateToLabelColors(DriveState.Value);
            DriveStatusTextColor = fgColor;
            DriveStatusBackColor = bgColor;
        }

        private (string textColor, string backColor) DriveStateToLabelColors(DriveStates state)
        {
            // Returns color names as plain strings. Example: MOTION_BLOCKED gives Yellow text on
            // Red. States not listed, such as LOCKDOWN, HW_FAILURE, DYNAMIC_BREAK and
            // ESTOP_DYNAMIC_BREAK, fall to Black on Magenta.
            return state switch
            {
                DriveStates.ENABLING => ("Black", "Cyan"),

                DriveStates.ENABLED
                or DriveStates.MOTION_POS
                or DriveStates.MOTION_NEG
                or DriveStates.MOTION_BOTH => ("Black", "LimeGreen"),

                DriveStates.DISABLED
                or DriveStates.RESETTING
                or DriveStates.SENDING_STATE
                or DriveStates.FORCED_DISABLE
                or DriveStates.DISABLED_MOTION_POS
                or DriveStates.DISABLED_MOTION_NEG
                or DriveStates.DISABLED_MOTION_BOTH => ("Black", "Yellow"),

                DriveStates.OFFLINE => ("Black", "Gray"),

                DriveStates.SHUTDOWN => ("White", "Red"),

                DriveStates.ESTOPPED
                or DriveStates.MOTION_BLOCKED
                or DriveStates.CONTROLLED
                or DriveStates.ESTOP_CONTROLLED => ("Yellow", "Red"),

                _ => ("Black", "Magenta"),
            };
        }
        #endregion

        #region DriveStatusText
        private string? m_driveStatusText;
        /// <summary>
        /// Normally written by UpdateLabel; null when there is no node or no state.
        /// </summary>
        public string? DriveStatusText
        {
            get => m_driveStatusText;
            set => SetProperty(ref m_driveStatusText, value);
        }
        #endregion

        #region DriveStatusTextColor
        private string? m_driveStatusTextColor;
        /// <summary>
        /// Foreground color name paired with DriveStatusBackColor; both come from
        /// DriveStateToLabelColors.
        /// </summary>
        public string? DriveStatusTextColor
        {
            get => m_driveStatusTextColor;
            private set => SetProperty(ref m_driveStatusTextColor, value);
        }
        #endregion

        #region DriveStatusBackColor
        private string? m_driveStatusBackColor;
        /// <summary>
        /// Background color name; cleared to null together with the text when there is no state.
        /// </summary>
        public string? DriveStatusBackColor
        {
            get => m_driveStatusBackColor;
            private set => SetProperty(ref m_driveStatusBackColor, value);
        }
        #endregion

        #region ReadonlyFields
        /// <summary>
        /// When null, none of the field view models below were created.
        /// </summary>
        private readonly INode? m_node;

        /// <summary>
        /// Status fields from the alert group status parameter; all are null when the node is null.
        /// </summary>
        private readonly IFieldVM? m_hwFailureStatusField;
        private readonly IFieldVM? m_disableStopStatusField;
        private readonly IFieldVM? m_shutdownAccumStatusField;
        private readonly IFieldVM? m_motionBlockStatusField;
        private readonly IFieldVM? m_notReadyStatusField;
        private readonly IFieldVM? m_disabledStatusField;

        /// <summary>
        /// Alert register fields used for the E-stop and lockdown checks.
        /// </summary>
        private readonly IFieldVM? m_estopAlertField;
        private readonly IFieldVM? m_homeLockdownAlertField;
        private readonly IFieldVM? m_limitLockdownAlertField;
        private readonly IFieldVM? m_ioInvalidLockdownAlertField;
        private readonly IFieldVM? m_mvBufOverrunLockdownAlertField;
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (IsDisposed) return;

            base.Dispose(disposing);
            // The node check matches the constructor, where fields are created only when a node
            // was supplied.
            if (disposing && (m_node != null))
            {
                // Handlers are removed before any field is disposed, so a change raised during
                // disposal cannot re-enter UpdateDriveState.
                m_hwFailureStatusField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_disableStopStatusField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_shutdownAccumStatusField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_motionBlockStatusField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_notReadyStatusField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_disabledStatusField?.ValueChanged.RemoveHandler(UpdateDriveState);

                m_estopAlertField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_homeLockdownAlertField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_limitLockdownAlertField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_ioInvalidLockdownAlertField?.ValueChanged.RemoveHandler(UpdateDriveState);
                m_mvBufOverrunLockdownAlertField?.ValueChanged.RemoveHandler(UpdateDriveState);

                // Each field view model was created by this instance, so it is disposed here.
                m_hwFailureStatusField?.Dispose();
                m_disableStopStatusField?.Dispose();
                m_shutdownAccumStatusField?.Dispose();
                m_motionBlockStatusField?.Dispose();
                m_notReadyStatusField?.Dispose();
                m_disabledStatusField?.Dispose();

                m_estopAlertField?.Dispose();
                m_homeLockdownAlertField?.Dispose();
                m_limitLockdownAlertField?.Dispose();
                m_ioInvalidLockdownAlertField?.Dispose();
                m_mvBufOverrunLockdownAlertField?.Dispose();
            }
        }
    }
}
