/*
 * Backs a dialog that turns regenerative shunting on or off for the active motor node and, on OK,
 * writes new shunt thresholds. The constructor binds an editable shadow of the VRSEnable bit, the
 * disable, platform and low-bus fields, and the bus-voltage and threshold parameters, and throws
 * if any of them is missing. Toggling the shadow records a bus-voltage snapshot and marks a
 * change, and field changes re-raise CanModify and WarningMessage for the view. SaveChanges, run
 * by the OK command, derives the thresholds from that snapshot before committing the bit, while
 * Cancel only sets DialogResult, so the shadow's edit is never committed.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class VectorRegenShuntVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Snapshots above this bus voltage make SaveChanges restore the default thresholds instead
        /// of scaling them.
        /// </summary>
        private const double FRACTIONAL_VRS_LIMIT_V = 57.0;
        /// <summary>
        /// Multipliers applied to the snapshot: with a 48 V snapshot the on level becomes 52.8 V
        /// and the off level 50.4 V, so the on level always sits above the off level.
        /// </summary>
        private const double FRACTIONAL_VRS_ON_FACT = 1.1;
        private const double FRACTIONAL_VRS_OFF_FACT = 1.05;

        private readonly IParamField m_isDisabled;
        private readonly IParamField m_hwPlatform;
        private readonly IParamField m_lpb;
        private readonly INodeParameter<double> m_vrsOnLevel;
        private readonly INodeParameter<double> m_vrsOffLevel;
        private readonly IParameter<double> m_busVolts;

        /// <summary>
        /// Editable copy of VRSEnable; the device value changes only when SaveChanges calls
        /// CommitValue.
        /// </summary>
        private readonly IFieldShadowVM m_vrsEnabled;
        /// <summary>
        /// Bus voltage read at the moment the shadow was switched to true; SaveChanges uses it
        /// rather than the live reading.
        /// </summary>
        private double m_busVoltsSnapshot;
        /// <summary>
        /// Set only by VrsEnabled_Changed while the shadow is writable, so SaveChanges does nothing
        /// if the user never toggled the setting.
        /// </summary>
        private bool m_changeRequested;

        public VectorRegenShuntVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
            return;
        }

        public VectorRegenShuntVM(INode node, IFieldVMFactory shadowFieldFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            m_okCmd = new RelayCommandWrapper(() =>
            {
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommandWrapper(() => DialogResult = false);

            var createShadowResult = shadowFieldFactory.TryCreateShadow(node, ParameterKeys.ConfigHardware, "VRSEnable");
            var successCreateShadow = createShadowResult.Item1;
            m_vrsEnabled = createShadowResult.Item2;

            // Only the existence of the VRSEnable field is checked here; the discarded field is
            // reached through the shadow instead.
            var vrsEnableFieldAssigned = node.TryGetField(ParameterKeys.ConfigHardware, "VRSEnable", out _);
            var paramDisabledAssigned = node.TryGetField(ParameterKeys.Status1Rt, "Disabled", out m_isDisabled);
            bool paramHwPlatformAssigned = node.TryGetField(ParameterKeys.OptionRegister, "HwPlatform", out m_hwPlatform);
            var paramLpbAssigned = node.TryGetField(ParameterKeys.AlertRegister, "BusVoltageLow", out m_lpb);

            var vrsOffLevelAssigned = node.TryGetParam(ParameterKeys.RegenDumpRate, out m_vrsOffLevel);
            var vrsOnLevelAssigned = node.TryGetParam(ParameterKeys.RegenTripVoltage, out m_vrsOnLevel);
            var busVoltsAssigned = node.TryGetParam(ParameterKeys.BusVoltageMeas, out m_busVolts);

            // Every lookup must succeed, because the handlers and CanModify dereference these
            // fields without null checks.
            if (!successCreateShadow || !vrsEnableFieldAssigned || !paramDisabledAssigned || !paramHwPlatformAssigned ||
                 !paramLpbAssigned || !vrsOffLevelAssigned || !vrsOnLevelAssigned || !busVoltsAssigned)
            {
                m_vrsEnabled?.Dispose();
                throw new InvalidOperationException(nameof(VectorRegenShuntVM) + ".Required parameters are not available");
            }

            // Write-access changes use the access handler, so CanModify is re-evaluated when the
            // shadow becomes writable or read-only.
            m_vrsEnabled.ValueChanged.AddHandler(VrsEnabled_Changed);
            m_vrsEnabled.WriteAccessChanged.AddHandler(Access_ValueChanged);
            m_hwPlatform.ValueChanged.AddHandler(Access_ValueChanged);
            m_isDisabled.ValueChanged.AddHandler(Access_ValueChanged);
            m_lpb.ValueChanged.AddHandler(Access_ValueChanged);
        }

        private void VrsEnabled_Changed(object sender, EventArgs e)
        {
            // Changes that arrive while the shadow is read-only only refresh the view and are not
            // recorded as a user request.
            if (m_vrsEnabled.CanModify)
            {
                // Switching to true freezes the current bus voltage; switching to false keeps the
                // old snapshot, which SaveChanges then ignores.
                if (m_vrsEnabled.ValueBool)
                    m_busVoltsSnapshot = m_busVolts.Value;
                m_changeRequested = true;
            }

            OnPropertyChanged(nameof(CanModify));
            OnPropertyChanged(nameof(WarningMessage));
        }

        private void Access_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(CanModify));
            OnPropertyChanged(nameof(WarningMessage));
        }

        #region IParameterInfo

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        #endregion IParameterInfo

        #region Parameter Info

        public IFieldVM VrsEnabled => m_vrsEnabled;

        /// <summary>
        /// Turning shunting off needs only a writable shadow; turning it on also needs the motor
        /// disabled (Disabled nonzero) and either HwPlatform equal to 1 or BusVoltageLow equal to
        /// 0.
        /// </summary>
        public bool CanModify => m_vrsEnabled.CanModify && 
                                 (m_vrsEnabled.ValueBool ||
                                 (m_isDisabled.Value != 0 && (m_hwPlatform.Value == 1 || m_lpb.Value == 0)));
        

        public string WarningMessage
        {
            get
            {
                // Explains only a blocked setting: a disabled motor with BusVoltageLow 0 gets
                // null, a disabled motor with low bus voltage is asked to restore it, and an
                // enabled motor is asked to be disabled.
                if (!CanModify)
                {
                    if (m_isDisabled.Value != 0)
                    {
                        if (m_lpb.Value == 0)
                        {
                            return null;
                        }
                        return "Restore bus voltage to change this setting";
                    }
                    else
                    {
                        return "Disable the motor to change this setting";
                    }
                }
                return null;
            }
        }

        #endregion Parameter Info

        public void SaveChanges()
        {
            // Nothing is written unless the user toggled the bit and the shadow is still writable
            // at save time.
            if (!m_changeRequested || !m_vrsEnabled.CanModify)
                return;

            // Thresholds are derived only when enabling with HwPlatform other than 1; disabling,
            // or platform 1, commits the bit alone.
            if (m_vrsEnabled.ValueBool && m_hwPlatform.Value != 1)    // Vector Regen 
            {
                // A 60 V snapshot exceeds the limit and reloads both defaults, while a snapshot of
                // exactly 57 V still takes the scaled branch.
                if (m_busVoltsSnapshot > FRACTIONAL_VRS_LIMIT_V)
                {
                    // reset to default by requesting a "reload"
                    m_vrsOffLevel.ReloadDefault();
                    m_vrsOnLevel.ReloadDefault();
                }
                else
                {
                    // Recalculate the thresholds based on the snapshot of Bus Voltage that was taken when "True" was selected
                    m_vrsOffLevel.ValueSetRequest(FRACTIONAL_VRS_OFF_FACT * m_busVoltsSnapshot);
                    m_vrsOnLevel.ValueSetRequest(FRACTIONAL_VRS_ON_FACT * m_busVoltsSnapshot);
                }
            }
            // The threshold requests are issued before the enable bit is committed.
            m_vrsEnabled.CommitValue();
        }

        #region Command Handling

        // there's no need to create a wrapper for the buttonsvm command as we are not accessing the services from VectorRegenShuntVM
        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;
        /// <summary>
        /// Returning null after disposal leaves the bound buttons with no command to run.
        /// </summary>
        public IRelayCommand OkClick => m_disposed ? null : m_okCmd ;

        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd ;

        private bool? m_dialogResult = null;
        /// <summary>
        /// Set once by OK or Cancel; the view observes the change through the notification raised
        /// by SetProperty.
        /// </summary>
        public bool? DialogResult { get { return m_dialogResult; } private set { SetProperty(ref m_dialogResult, value); } }
        #endregion Command Handling

        #region IDisposable

        private bool m_disposed;

        /// <summary>
        /// The m_disposed guard makes repeated calls harmless, and handlers are removed before the
        /// shadow is disposed, so none of them runs on this object afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_vrsEnabled.ValueChanged.RemoveHandler(VrsEnabled_Changed);
                    m_vrsEnabled.WriteAccessChanged.RemoveHandler(Access_ValueChanged);
                    m_hwPlatform.ValueChanged.RemoveHandler(Access_ValueChanged);
                    m_isDisabled.ValueChanged.RemoveHandler(Access_ValueChanged);
                    m_lpb.ValueChanged.RemoveHandler(Access_ValueChanged);

                    /* WPF (XAML) BINDINGS:   DO NOT DISPOSE any DTO objects here */
                    m_vrsEnabled.Dispose();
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
    }
}
