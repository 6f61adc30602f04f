/*
 * Builds, for one motor of an I/O hub node, the view models for that motor's six I/O assignments,
 * its model-type and connection bits, and its two soft limits, each found by offsetting a
 * parameter key by the motor number. All six I/O items share the window's IoHubUsageManager. This
 * class turns that manager's conflict events into ConflictsPresent and ConflictsToolTip
 * notifications, and turns MotorConnected changes into VelOnly notifications. The window view
 * model creates one instance per motor with the same manager and disposes them before the manager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// The view model for the motor specific portion (controls, information, etc.) of the configuration window.
    /// </summary>
    public class IoHubMotorConfigControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Creates a new <see cref="IoHubMotorConfigControlVM"/>.
        /// </summary>
        /// <param name="node">Node shared across the entire window.</param>
        /// <param name="motorNum">The motor number associated with this sub portion.</param>
        /// <param name="usageManager">Class that is used to manage IO usage across the entire window.</param>
        internal IoHubMotorConfigControlVM(INode node, MotorNum motorNum, IoHubUsageManager usageManager)
            : this(node, motorNum, usageManager, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Creates a new <see cref="IoHubMotorConfigControlVM"/>.
        /// </summary>
        /// <param name="node">Node shared across the entire window.</param>
        /// <param name="motorNum">The motor number associated with this sub portion.</param>
        /// <param name="usageManager">Class that is used to manage IO usage across the entire window.</param>
        /// <param name="paramVmFactory">Class to create parameter view models.</param>
        /// <param name="fieldVmFactory">Class to create field view models.</param>
        private IoHubMotorConfigControlVM(INode node, MotorNum motorNum, IoHubUsageManager usageManager, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Only I/O hub nodes are accepted because each config item needs the IIpHubNode
            // interface. The pattern variable ipHubNode is reused below.
            if (!(node is IIpHubNode ipHubNode))
            {
                throw new ArgumentException("Window is only supported for I/O Hubs.", nameof(node));
            }

            // Unknown is rejected because the motor number's integer value offsets every parameter
            // key below.
            if (motorNum == MotorNum.Unknown)
            {
                throw new ArgumentException("Must have a valid motor num", nameof(motorNum));
            }

            m_motorNum = motorNum;
            m_usageManager = usageManager;

            // All six I/O assignments for this motor are fields of one configuration parameter,
            // found by offsetting the Motor0 key by the motor number's integer value.
            var paramKey = sFndCLIWrapper.ParameterKeys.kMotorInputsShow0 + (int)m_motorNum;

            // Each I/O item pairs a selection field with its polarity field from the same
            // parameter. Each item also receives the shared usage manager, so one input claimed by
            // several items can be detected across all motors of the window.
            var pos = fieldVmFactory.TryCreate(node, paramKey, "Positive Limit").Item2;
            var posPol = fieldVmFactory.TryCreate(node, paramKey, "PosLimitPolarity").Item2;
            PosLimConfigItem = new IoHubMotorIoConfigItemVM(ipHubNode, pos, posPol, m_usageManager);

            var neg = fieldVmFactory.TryCreate(node, paramKey, "Negative Limit").Item2;
            var negPol = fieldVmFactory.TryCreate(node, paramKey, "NegLimitPolarity").Item2;
            NegLimConfigItem = new IoHubMotorIoConfigItemVM(ipHubNode, neg, negPol, m_usageManager);

            var home = fieldVmFactory.TryCreate(node, paramKey, "Home Switch").Item2;
            var homePol = fieldVmFactory.TryCreate(node, paramKey, "HomeSwitchPolarity").Item2;
            HomeSwitchConfigItem = new IoHubMotorIoConfigItemVM(ipHubNode, home, homePol, m_usageManager);

            var stop = fieldVmFactory.TryCreate(node, paramKey, "Stop Switch").Item2;
            var stopPol = fieldVmFactory.TryCreate(node, paramKey, "StopSwitchPolarity").Item2;
            StopSwitchConfigItem = new IoHubMotorIoConfigItemVM(ipHubNode, stop, stopPol, m_usageManager);

            var post = fieldVmFactory.TryCreate(node, paramKey, "Position Capture").Item2;
            var postPol = fieldVmFactory.TryCreate(node, paramKey, "PositionCapturePolarity").Item2;
            PosnCapConfigItem = new IoHubMotorIoConfigItemVM(ipHubNode, post, postPol, m_usageManager);

            var brake = fieldVmFactory.TryCreate(node, paramKey, "Brake Output").Item2;
            var brakePol = fieldVmFactory.TryCreate(node, paramKey, "BrakeOutputPolarity").Item2;
            // The brake output is the only item built with the extra true argument.
            BrakeConfigItem = new IoHubMotorIoConfigItemVM(ipHubNode, brake, brakePol, m_usageManager, true);

            // The model-type parameter uses the same per-motor offset as the configuration
            // parameter.
            var modelKey = sFndCLIWrapper.ParameterKeys.PK_IPHUB_M0STATUSWORD + (int)m_motorNum;
            VelocityMode = fieldVmFactory.TryCreate(node, modelKey, "MotorModelType").Item2;
            MotorConnected = fieldVmFactory.TryCreate(node, modelKey, "MotorConnected").Item2;

            // Soft limits take two keys per motor, so the offset is doubled. For example, a motor
            // whose integer value is 2 uses the Motor0 keys plus 4.
            var key0 = sFndCLIWrapper.ParameterKeys.V_MOTOR0_Soft_Limit_0_Torg + 2 * (int)m_motorNum;
            var key1 = sFndCLIWrapper.ParameterKeys.V_MOTOR0_Soft_Limit_1_Tled + 2 * (int)m_motorNum;
            SoftLim0 = paramVmFactory.TryCreate(node, key0, ParamNameFormat.DisplayLong).Item2;
            SoftLim1 = paramVmFactory.TryCreate(node, key1, ParamNameFormat.DisplayLong).Item2;

            // Both limits are written only when both view models exist, so one soft limit is never
            // zeroed without the other.
            ResetSoftLimsCommand = new RelayCommand(() =>
            {
                if (SoftLim0 != null && SoftLim1 != null)
                {
                    SoftLim0.Value = "0";
                    SoftLim1.Value = "0";
                }
            });

            // MotorConnected is dereferenced here, so the factory must have produced that field
            // for this node. Both subscriptions are removed in Dispose.
            MotorConnected.ValueChanged.AddHandler(MotorConnected_Changed);
            m_usageManager.MotorConflictsChanged.AddHandler(MotorConflicts_Changed);
        }

        /// <inheritdoc cref="IRebindToActiveNode.AllowedNodes" />
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes =>
            new List<sFndCLIWrapper.cliNodeIds>
            {
                sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB
            };

        /// <summary>
        /// Handler for when conflict status changes in the <see cref="m_usageManager"/>.
        /// </summary>
        private void MotorConflicts_Changed(object sender, MotorNum args)
        {
            // Both properties are recomputed from the usage manager on every read, so change
            // notifications are enough. The handler does not filter on the motor number it
            // receives, so every instance refreshes on any motor's change.
            OnPropertyChanged(nameof(ConflictsPresent));
            OnPropertyChanged(nameof(ConflictsToolTip));
        }

        /// <summary>
        /// Handler for when the indication of a motor connection has changed.
        /// </summary>
        private void MotorConnected_Changed(object sender, EventArgs args)
        {
            // VelOnly depends on MotorConnected, so both are announced together when the
            // connection bit changes.
            OnPropertyChanged(nameof(VelOnly));
            OnPropertyChanged(nameof(MotorConnected));
        }

        /// <summary>Returns <see langword="true"/> when there are any motor conflicts for this sub window, otherwise <see langword="false"/>.</summary>
        public bool ConflictsPresent => m_usageManager.GetMotorConflicts(m_motorNum).Any();

        /// <summary>
        /// A tool tip message for indicating any motor issues which would be placed on the warning icon.
        /// </summary>
        public string ConflictsToolTip => m_usageManager.GetMotorConflictString(m_motorNum) ?? "No issues present";

        /// <summary>This property holds the model for the positive limit config item.</summary>
        public IoHubMotorIoConfigItemVM PosLimConfigItem { get; }

        /// <summary>This property holds the model for the negative limit config item.</summary>
        public IoHubMotorIoConfigItemVM NegLimConfigItem { get; }

        /// <summary>This property holds the model for the home switch config item.</summary>
        public IoHubMotorIoConfigItemVM HomeSwitchConfigItem { get; }

        /// <summary>This property holds the model for the stop switch config item.</summary>
        public IoHubMotorIoConfigItemVM StopSwitchConfigItem { get; }

        /// <summary>This property holds the model for the brake config item.</summary>
        public IoHubMotorIoConfigItemVM BrakeConfigItem { get; }

        /// <summary>This property holds the model for the position capture config item.</summary>
        public IoHubMotorIoConfigItemVM PosnCapConfigItem { get; }

        /// <summary>This property holds the motor model type field of the motor associated with this view model.</summary>
        public IFieldVM VelocityMode { get; private set; }

        /// <summary>This property refers to the MotorConnected state of the motor associated with this view model.</summary>
        public IFieldVM MotorConnected { get; private set; }

        // member used to expose the velocity mode configuration

        /// <summary>Returns <see langword="true"/> if this motor is in velocity mode, otherwise <see langword="false"/>.</summary>
        public bool VelOnly => VelocityMode != null &&
                               MotorConnected != null &&
                               MotorConnected.ValueBool && !VelocityMode.ValueBool;

        /// <summary>This property is a model for the soft limit 0 parameter.</summary>
        public IParameterVM SoftLim0 { get; private set; }

        /// <summary>This property is a model for the soft limit 1 parameter.</summary>
        public IParameterVM SoftLim1 { get; private set; }

        /// <summary>A command that resets the soft limits to zero.</summary>
        public IRelayCommand ResetSoftLimsCommand { get; }

        /// <summary>
        /// Helper method to free the resources of this class.
        /// </summary>
        /// <param name="disposing">Value indicating whether the method is being called by user code or during a garbage collection.</param>
        protected virtual void Dispose(bool disposing)
        {
            // m_disposed makes repeated calls do nothing after the first.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Handlers are removed first so that no notification reaches a partly disposed
                    // object. The usage manager belongs to the window, which disposes it
                    // separately, so only the subscription is dropped here.
                    m_usageManager.MotorConflictsChanged.RemoveHandler(MotorConflicts_Changed);
                    MotorConnected?.ValueChanged.RemoveHandler(MotorConnected_Changed);
                    // The six config items are always created by the constructor, so they are
                    // disposed without null checks. The model-type field and soft limits use
                    // null-conditional calls, matching the null checks in VelOnly and the reset
                    // command.
                    PosLimConfigItem.Dispose();
                    NegLimConfigItem.Dispose();
                    HomeSwitchConfigItem.Dispose();
                    StopSwitchConfigItem.Dispose();
                    PosnCapConfigItem.Dispose();
                    BrakeConfigItem.Dispose();
                    VelocityMode?.Dispose();
                    MotorConnected?.Dispose();
                    SoftLim0?.Dispose();
                    SoftLim1?.Dispose();
                }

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

        /// <summary>This member holds the motor number associated with this view model.</summary>
        private readonly MotorNum m_motorNum;

        /// <summary>This member holds onto a reference to the IO usage manager.</summary>
        private readonly IoHubUsageManager m_usageManager;

        // Flag: Has Dispose already been called?
        private bool m_disposed;
    }
}
