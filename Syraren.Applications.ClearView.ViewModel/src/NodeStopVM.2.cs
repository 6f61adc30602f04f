/*
 * Backs a dialog for choosing how a node stops. Three shadow field view models over the option
 * register hold the stop style, Move Lock and Disable settings while the user edits them.
 * SelectedStopStyle and the Yes/No string properties translate between the dialog's controls and
 * those fields, and a change to Disable forces or restores Move Lock. OK commits all three fields
 * and sets DialogResult to true; Cancel only sets it to false, so no commit is made.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class NodeStopVM : ObservableObject, IRebindToActiveNode
    {
        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;
        /// <summary>
        /// Null until OK or Cancel is pressed.
        /// </summary>
        private bool? m_dialogResult;
        private NodeStopTypeEnum m_currentStopStyle;
        /// <summary>
        /// The Move Lock value saved when Disable was turned on; null until that first happens.
        /// </summary>
        private bool? m_originalEstopSetting = null;

        public NodeStopVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        { }

        public NodeStopVM(INode node, IFieldVMFactory fieldVmFactory)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            m_okCmd = new RelayCommand(() =>
            {
                SaveChanges();
                DialogResult = true;
            });

            m_cancelCmd = new RelayCommand(() =>
            {
                DialogResult = false;
            });

            // All three fields come from the same option register and are addressed by field name.
            StopStyle = fieldVmFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.iOptionReg, "Stop Style");
            EStop = fieldVmFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.iOptionReg, "Move Lock");
            DisableStop = fieldVmFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.iOptionReg, "Disable");

            // defaulting the selcted combo box item. 
            SelectedStopStyle = (NodeStopTypeEnum)StopStyle.ValueUInt;

            DisableStop.ValueChanged.AddHandler(ForceEStopOn);
        }

        #region DisableStop effect on EStop
        /// <summary>
        /// Example: with Move Lock off, checking Disable remembers off and sets Move Lock on;
        /// unchecking Disable returns it to off. If Disable is turned off before it was ever turned
        /// on, nothing is remembered and Move Lock is set on. The remembered value is not cleared
        /// after restoring, and the next check of Disable overwrites it.
        /// </summary>
        private void ForceEStopOn(object sender, EventArgs e)
        {
            // Here's the behavior we need: if you check Disable-->force eStopOn and lock it (do not let user change).
            //                              When you uncheck Disable, revert to the original eStop setting.
            if (DisableStop.ValueBool)
            {
                m_originalEstopSetting = EStop.ValueBool;
                EStop.ValueBool = true;
            }
            else if (m_originalEstopSetting.HasValue)
            {
                EStop.ValueBool = m_originalEstopSetting.Value;
            }
            else
            {
                EStop.ValueBool = true;
            }

            // Only EStop is announced. LockOutMoves reads the same field but gets no notice from
            // here.
            OnPropertyChanged(nameof(EStop));
        }
        #endregion

        /// <summary>
        /// Commits in a fixed order: stop style, then Move Lock, then Disable.
        /// </summary>
        private void SaveChanges()
        {
            StopStyle.CommitValue();
            EStop.CommitValue();
            DisableStop.CommitValue();
        }

        public IFieldShadowVM? StopStyle { get; }
        public IFieldShadowVM? EStop { get; }
        public IFieldShadowVM? DisableStop { get; }

        public NodeStopTypeEnum SelectedStopStyle
        {
            get => m_currentStopStyle;
            set
            {
                // The shadow field is written on every set, even when SetProperty sees the same
                // value. The enum value is cast straight to the field's raw number.
                SetProperty(ref m_currentStopStyle, value, nameof(SelectedStopStyle));

                // Be sure to update the StopStyle view model on every change of the stop style!
                if (StopStyle != null)
                {
                    StopStyle.ValueUInt = (uint)m_currentStopStyle;
                }
            }
        }

        public string DisableAfterMoveDone
        {
            get => (DisableStop != null && DisableStop.ValueBool) ? "Yes" : "No";
            set
            {
                if (DisableStop != null)
                {
                    // Only the exact, case-sensitive text "Yes" gives true; any other string
                    // clears the bit.
                    DisableStop.ValueBool = value.Equals("Yes") ? true : false;
                }
            }
        }
        public string LockOutMoves
        {
            get => (EStop != null && EStop.ValueBool) ? "Yes" : "No";
            set
            {
                if (EStop != null)
                {
                    EStop.ValueBool = value.Equals("Yes") ? true : false;
                }
            }
        }

        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value, "DialogResult");
        }

        /// <summary>
        /// After disposal the commands are withheld and null is returned.
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // Unsubscribes before disposing the fields and commands; the IsDisposed guard
                    // makes later calls do nothing.
                    DisableStop.ValueChanged.RemoveHandler(ForceEStopOn);

                    StopStyle.Dispose();
                    EStop.Dispose();
                    DisableStop.Dispose();

                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
