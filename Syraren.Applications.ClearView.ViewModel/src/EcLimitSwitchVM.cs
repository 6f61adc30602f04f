/*
 * Backs a dialog that sets the EtherCAT input-capture source and polarity of the negative and
 * positive limit switches on MX4plus multi-axis nodes. Four shadow fields hold the editable
 * limit-switch values, and the OK command commits them. Two plain fields read the home sensor and
 * interlock sources so the dialog can warn when a limit switch shares an input with them. Changes
 * to any of these fields raise PropertyChanged for the computed ShowWarning properties, which
 * compare sources against InputSrc.A and InputSrc.B.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcLimitSwitchVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        public EcLimitSwitchVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance) { }

        internal EcLimitSwitchVM(INode node, IFieldVMFactory fieldViewModelFactory)
        {
            // Rejects, with ArgumentNullException, both a null node and a node on any other
            // platform.
            if (node == null || node.HardwarePlatform != sFndCLIWrapper.cliMNOptionReg._hwPlatforms.platformMX4plusMuliAxis)
                throw new ArgumentNullException(nameof(node));

            NegLimSwitch        = fieldViewModelFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.ecatInputCapture, nameof(IEtherCATInputCapture.NegLimSwitchSrc));
            NegLimSwitchInverted = fieldViewModelFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.ecatInputCapture, nameof(IEtherCATInputCapture.NegLimSwitchSrcIsInverted));
            PosLimSwitch        = fieldViewModelFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.ecatInputCapture, nameof(IEtherCATInputCapture.PosLimSwitchSrc));
            PosLimSwitchInverted = fieldViewModelFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.ecatInputCapture, nameof(IEtherCATInputCapture.PosLimSwitchSrcIsInverted));
            m_homeSwitchSrc     = fieldViewModelFactory.Create(node,       sFndCLIWrapper.ParameterKeys.ecatInputCapture, nameof(IEtherCATInputCapture.HomeSensorSrc));
            m_interlockSrc      = fieldViewModelFactory.Create(node,       sFndCLIWrapper.ParameterKeys.ecatInputCapture, nameof(IEtherCATInputCapture.InterlockSrc));

            // The "both" warnings depend only on the two limit switches. The per-switch warnings
            // also depend on the home and interlock sources, so all four fields feed
            // UpdateWarnings.
            NegLimSwitch.ValueChanged.AddHandler(UpdateDualUseWarnings);
            PosLimSwitch.ValueChanged.AddHandler(UpdateDualUseWarnings);
            NegLimSwitch.ValueChanged.AddHandler(UpdateWarnings);
            PosLimSwitch.ValueChanged.AddHandler(UpdateWarnings);
            m_homeSwitchSrc.ValueChanged.AddHandler(UpdateWarnings);
            m_interlockSrc.ValueChanged.AddHandler(UpdateWarnings);

            m_okCmd = new RelayCommand(
                ()=>
                {
                    // Only the four limit-switch shadows are committed; the home and interlock
                    // sources are read here but never written.
                    NegLimSwitch.CommitValue();
                    NegLimSwitchInverted.CommitValue();
                    PosLimSwitch.CommitValue();
                    PosLimSwitchInverted.CommitValue();
                    DialogResult = true;
                });
            m_cancelCmd = new RelayCommand(
                () =>
                {
                    DialogResult = false;
                });
        }

        /// <summary>
        /// Maps the inversion flag to display text: false shows "Turns On" and true shows "Turns
        /// Off".
        /// </summary>
        public IReadOnlyDictionary<Boolean, String> InputCapturePolarityDictionary { get; } = new Dictionary<Boolean, String> { {false,"Turns On"},{true,"Turns Off" } };

        public IFieldShadowVM NegLimSwitch { get; }
        public IFieldShadowVM NegLimSwitchInverted { get; }
        public IFieldShadowVM PosLimSwitch { get; }
        public IFieldShadowVM PosLimSwitchInverted { get; }

        private void UpdateDualUseWarnings(Object sender, EventArgs e) { OnPropertyChanged(nameof(ShowWarningABoth)); OnPropertyChanged(nameof(ShowWarningBBoth));}
        private void UpdateWarnings(Object sender, EventArgs e) { OnPropertyChanged(nameof(ShowWarningAPos)); OnPropertyChanged(nameof(ShowWarningANeg)); OnPropertyChanged(nameof(ShowWarningBPos)); OnPropertyChanged(nameof(ShowWarningBNeg)); }
        /// <summary>
        /// True when both limit switches use input A; for example, Pos A with Neg B gives false.
        /// </summary>
        public Boolean ShowWarningABoth => PosLimSwitch.ValueUInt == (UInt32)InputSrc.A && NegLimSwitch.ValueUInt == (UInt32)InputSrc.A;
        /// <summary>
        /// Warns when the positive switch uses A while A is already the interlock or home source.
        /// For example, interlock A with Pos A gives true, and Neg B then gives ShowWarningANeg
        /// false.
        /// </summary>
        public Boolean ShowWarningAPos => ShowWarningA && PosLimSwitch.ValueUInt == (UInt32)InputSrc.A;
        public Boolean ShowWarningANeg => ShowWarningA && NegLimSwitch.ValueUInt == (UInt32)InputSrc.A;
        private Boolean ShowWarningA => m_interlockSrc.ValueUInt == (UInt32)InputSrc.A || m_homeSwitchSrc.ValueUInt == (UInt32)InputSrc.A;
        /// <summary>
        /// Same checks as the A group, applied to input B.
        /// </summary>
        public Boolean ShowWarningBBoth => PosLimSwitch.ValueUInt == (UInt32)InputSrc.B && NegLimSwitch.ValueUInt == (UInt32)InputSrc.B;
        public Boolean ShowWarningBPos => ShowWarningB && PosLimSwitch.ValueUInt == (UInt32)InputSrc.B;
        public Boolean ShowWarningBNeg => ShowWarningB && NegLimSwitch.ValueUInt == (UInt32)InputSrc.B;
        private Boolean ShowWarningB => m_interlockSrc.ValueUInt == (UInt32)InputSrc.B || m_homeSwitchSrc.ValueUInt == (UInt32)InputSrc.B;

        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        public Boolean? DialogResult { get => m_dialogResult; private set => SetProperty(ref m_dialogResult, value); }

        readonly IFieldVM m_homeSwitchSrc;
        readonly IFieldVM m_interlockSrc;

        readonly RelayCommand m_okCmd, m_cancelCmd;
        Boolean? m_dialogResult = null;

        protected override void Dispose(Boolean disposing)
        {
            // Guards against a second Dispose removing handlers or disposing fields again.
            if (IsDisposed) return;

            base.Dispose(disposing);

            if (disposing)
            {
                // Every subscription made in the constructor is removed here, in matching pairs.
                NegLimSwitch.ValueChanged.RemoveHandler(UpdateDualUseWarnings);
                PosLimSwitch.ValueChanged.RemoveHandler(UpdateDualUseWarnings);
                NegLimSwitch.ValueChanged.RemoveHandler(UpdateWarnings);
                PosLimSwitch.ValueChanged.RemoveHandler(UpdateWarnings);
                m_homeSwitchSrc.ValueChanged.RemoveHandler(UpdateWarnings);
                m_interlockSrc.ValueChanged.RemoveHandler(UpdateWarnings);

                NegLimSwitch.Dispose();
                NegLimSwitchInverted.Dispose();
                PosLimSwitch.Dispose();
                PosLimSwitchInverted.Dispose();
            }
        }
    }
}
