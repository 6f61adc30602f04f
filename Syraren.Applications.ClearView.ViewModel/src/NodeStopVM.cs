/*
 * Backs a dialog that edits a node's stop behaviour: the stop style, whether moves lock out, and
 * whether the drive disables. All three are shadow field view models over the same StopStyle key,
 * and CommitValue writes them back only when the OK command runs; Cancel only sets DialogResult to
 * false. Turning the disable option on forces move lock-out on and remembers the previous setting,
 * so turning disable off can restore it.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class NodeStopVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        public NodeStopVM()
            : this(
                  ClearView.Instance.NetworkTree.ActiveNode,
                  Field.FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Throws ArgumentNullException for a null node; the fields are created before
        /// SelectedStopStyle is seeded, so its setter can write back into StopStyle.
        /// </summary>
        public NodeStopVM(
            INode node,
            IFieldVMFactory fieldVmFactory)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            // OK commits the fields before it sets DialogResult, so a view that closes on that
            // result sees committed values.
            m_okCmd = new RelayCommandWrapper(() => { SaveChanges();
                DialogResult = true; });

            m_cancelCmd = new RelayCommandWrapper(() => { DialogResult = false; });

            StopStyle = fieldVmFactory.CreateShadow(node, ParameterKeys.StopType, "Stop Style");
            EStop = fieldVmFactory.CreateShadow(node, ParameterKeys.StopType, "Move Lock");
            DisableStop = fieldVmFactory.CreateShadow(node, ParameterKeys.StopType, "Disable");

            // Seeds the enum selection from the field's current value; the setter writes the same
            // value back into StopStyle.
            SelectedStopStyle = (NodeStopType)StopStyle.ValueUInt;

            DisableStop.ValueChanged.AddHandler(DisableStop_ValueChanged);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;

        private bool? m_dialogResult;
        private NodeStopType m_currentStopStyle;
        /// <summary>
        /// Holds the lock-out value saved when disable turns on; it stays null until that first
        /// happens.
        /// </summary>
        private bool? m_originalEstopSetting;

        /// <summary>
        /// Example: lock-out off, then disable on, saves false and forces lock-out to true; turning
        /// disable off again restores false. If disable goes off with nothing saved, lock-out is
        /// set to true.
        /// </summary>
        private void DisableStop_ValueChanged(object? sender, EventArgs e)
        {
            if (DisableStop.ValueBool)
            {
                m_originalEstopSetting = EStop.ValueBool;
                EStop.ValueBool = true;
            }
            else if (m_originalEstopSetting != null)
            {
                EStop.ValueBool = m_originalEstopSetting.Value;
            }
            else
            {
                EStop.ValueBool = true;
            }
            OnPropertyChanged(nameof(EStop));
        }

        /// <summary>
        /// Called only from the OK command.
        /// </summary>
        private void SaveChanges()
        {
            StopStyle.CommitValue();
            EStop.CommitValue();
            DisableStop.CommitValue();
        }

        public IFieldShadowVM StopStyle { get; }
        public IFieldShadowVM EStop { get; }
        public IFieldShadowVM DisableStop { get; }

        /// <summary>
        /// SetProperty raises the notification first, then the numeric enum value is pushed into
        /// the StopStyle field.
        /// </summary>
        public NodeStopType SelectedStopStyle
        {
            get => m_currentStopStyle;
            set
            {
                SetProperty(ref m_currentStopStyle, value);
                if (StopStyle != null)
                    StopStyle.ValueUInt = (uint)m_currentStopStyle;
            }
        }

        /// <summary>
        /// The comparison ignores case, so "yes" sets the field and any other text, such as "N",
        /// clears it.
        /// </summary>
        public string DisableAfterMoveDone
        {
            get
            {
                if (DisableStop == null || !DisableStop.ValueBool)
                    return "No";

                return "Yes";
            }
            set
            {
                if (DisableStop != null)
                    DisableStop.ValueBool = value.Equals("Yes", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Uses the same "Yes"/"No" mapping as DisableAfterMoveDone, applied to the move lock-out
        /// field.
        /// </summary>
        public string LockOutMoves
        {
            get
            {
                if (EStop == null || !EStop.ValueBool)
                    return "No";

                return "Yes";
            }
            set
            {
                if (EStop != null)
                    EStop.ValueBool = value.Equals("Yes", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool? DialogResult
        {
            get => m_dialogResult;

            private set => SetProperty(ref m_dialogResult, value);
        }

        /// <summary>
        /// Both commands read as null once the instance is disposed, so a bound button no longer
        /// gets a command.
        /// </summary>
        public IRelayCommand? OkClick => m_disposed ? null : m_okCmd;
        public IRelayCommand? CancelClick => m_disposed ? null : m_cancelCmd;

        private bool m_disposed;

        /// <summary>
        /// Cleanup runs once; the disable handler is detached before the three shadow fields are
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here.
                    DisableStop.ValueChanged.RemoveHandler(DisableStop_ValueChanged);

                    StopStyle.Dispose();
                    EStop.Dispose();
                    DisableStop.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
