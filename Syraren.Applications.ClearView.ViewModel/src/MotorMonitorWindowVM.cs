/*
 * Builds the view model for a motor monitoring window. It wraps the node's interrupt timing,
 * per-slot figures, foreground time and rate, and the diagnostic and application communication
 * counters and buffer maxima in ParamStatsVM objects. It adds two plain parameter view models, for
 * cycles per interrupt and for the slot slice index. All of them are created once in the
 * constructor from the given node. Two subscriptions keep things in step: a change in the node's
 * access level re-raises HasFullAccess for bindings, and a change of slot slice index resets the
 * slot slice statistics. Dispose removes the access-level handler and disposes every wrapped view
 * model, once.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;
using VmParam = Syraren.Applications.ClearView.ViewModel.Parameter;


namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    ///     Viewmodel to the Motor Monitor Window on the Motors
    /// </summary>
    public class MotorMonitorWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose(bool) call; later calls see it and skip all cleanup.
        /// </summary>
        bool m_disposed;
        /// <summary>
        /// Kept so that HasFullAccess can read the current access level and Dispose can unsubscribe
        /// from the same node the constructor subscribed to.
        /// </summary>
        readonly INode m_node;

        /// <summary>
        ///     Ctor
        /// </summary>
        public MotorMonitorWindowVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, VmParam.ParamVMFactory.Instance)
        {
        }

        /// <summary>
        ///     Ctor
        /// </summary>
        public MotorMonitorWindowVM(INode node, VmParam.IParamVMFactory paramFactory)
        {
            // A null node is rejected before any subscription or view model is created, so nothing
            // needs undoing on that path.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            m_node = node;

            // The handler stays registered on the node until Dispose removes it with the matching
            // RemoveHandler call.
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            // Every statistic is read from the node by key. The third argument is display text,
            // empty for most; the fourth is a pattern string. The boolean is true for the counters
            // and false for the timing and size values.
            IsrOverruns = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_OVERRUN_COUNTER, "", "0", true);
            // Cycles per interrupt comes from the factory rather than from ParamStatsVM, so it is
            // a plain parameter view model; only Item2 of the returned pair is kept.
            CyclesPerInterrupt = paramFactory.TryCreate(node, ParameterKeys.PNID_MONITOR__CYCLESPERINT).Item2;
            IsrJitter = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_RUNTIME_JITTER, "Slot Jitter", "0", false);
            IsrAvg = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_RUNTIME_AVG, "", "0", false);
            Slot0 = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_SLOT_0, "", "0", false);
            Slot1 = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_SLOT_1, "", "0", false);
            Slot2 = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_SLOT_2, "", "0", false);
            Slot3 = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__ISR_SLOT_3, "", "0", false);
            // The index is created before SlotSlice, and its ValueChanged handler is attached at
            // once; that handler resets SlotSlice.
            SlotSliceIndex = paramFactory.TryCreate(node, ParameterKeys.PNID_MOTOR_STATS__SLOT_SLICE_INDEX).Item2;
            SlotSliceIndex.ValueChanged.AddHandler(SlotSliceIndex_ValueChanged);
            // Its values depend on whichever slot the index selects, which is why a change of
            // index resets it.
            SlotSlice = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__SLOT_SLICE_VALUE, "", "0.#", false);

            FgTime = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__FG_TIME, "Foreground Time", "0", false);
            FgRate = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__FG_RATE ,"Foreground Rate (Hz)", "0", false);

            // The diagnostic counters use PNID_MONITOR keys and the application counters below use
            // PNID_MOTOR_STATS keys; all of them pass empty display text and true.
            BadChecksumCntDiag = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__BAD_CHECKSUM_COUNT, "", "0", true);
            FragCntDiag = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__FRAG_COUNT, "", "0", true);
            StrayCntDiag = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__STRAY_COUNT, "", "0", true);
            OverrunCntDiag = new ParamStatsVM(node, ParameterKeys.PNID_MONITOR__OVERRUN_COUNT, "", "0", true);
            BadChecksumCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_BAD_CHECKSUM_COUNT, "", "0", true);
            FragCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_FRAG_COUNT, "", "0", true);
            StrayCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_STRAY_COUNT, "", "0", true);
            OverrunCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_OVERRUN_COUNT, "", "0", true);
            BadSequenceCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_SEQUENCE_ERROR_COUNT, "", "0", true);
            TxOverrunCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_TX_OVERRUN_COUNT, "", "0", true);
            RxOverrunCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_RX_OVERRUN_COUNT, "", "0", true);
            RxFifoOverrunCntApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_RX_FIFO_OVERRUN_COUNT, "", "0", true);

            // The three buffer maxima carry their own display text, giving the unit as characters,
            // and pass false like the timing values.
            RxFifoMaxApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_RX_FIFO_MAX, "Application Rx FIFO Size (Chars)", "0.#", false);
            RxBufferMaxApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_RX_BUFFER_MAX, "Application Rx Buffer Size (Chars)", "0.#", false);
            TxBufferMaxApp = new ParamStatsVM(node, ParameterKeys.PNID_MOTOR_STATS__APP_TX_BUFFER_MAX, "Application Tx Buffer Size (Chars)", "0.#", false);
        }

        #region // IRebindToActiveNode

        /// <summary>
        /// List of the Node Types this class has controls for
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        #endregion

        #region Motor Statistics Page Properties
        /// <summary>
        /// Communication statistics for the statistics page; each is set once in the constructor
        /// and disposed in Dispose(bool).
        /// </summary>
        public ParamStatsVM BadChecksumCntDiag { get; }
        public ParamStatsVM FragCntDiag { get; }
        public ParamStatsVM StrayCntDiag { get; }
        public ParamStatsVM OverrunCntDiag { get; }
        public ParamStatsVM BadChecksumCntApp { get; }
        public ParamStatsVM FragCntApp { get; }
        public ParamStatsVM StrayCntApp { get; }
        public ParamStatsVM OverrunCntApp { get; }
        public ParamStatsVM BadSequenceCntApp { get; }
        public ParamStatsVM TxOverrunCntApp { get; }
        public ParamStatsVM RxOverrunCntApp { get; }
        public ParamStatsVM RxFifoOverrunCntApp { get; }
        public ParamStatsVM RxFifoMaxApp { get; }
        public ParamStatsVM RxBufferMaxApp { get; }
        public ParamStatsVM TxBufferMaxApp { get; }
        #endregion

        #region Node's Access Level Changed
        /// <summary>
        /// HasFullAccess is computed on each read, so nothing else would tell bindings that it
        /// changed; raising PropertyChanged for it here makes the UI read the node's current level
        /// again.
        /// </summary>
        void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }
        #endregion

        #region Slot Stats
        /// <summary>
        /// A new index makes SlotSlice follow a different slot. Resetting it keeps values gathered
        /// under the previous index from carrying over to the new one.
        /// </summary>
        void SlotSliceIndex_ValueChanged(object s, EventArgs e)
        {
            SlotSlice.Reset();
        }
        #endregion

        #region Performance Statistics Page Properties

        /// <summary>
        /// Does the node have enough Access to modify the Needed controls
        /// </summary>
        public bool HasFullAccess => m_node?.NodeAccessLevel.Current >= cliNodeAccessLevel.FACTORY;

        /// <summary>
        /// Isr Overrun Count
        /// </summary>
        public ParamStatsVM IsrOverruns { get; }

        /// <summary>
        /// Cycles Per Interrupt Count
        /// </summary>
        public IParameterVM CyclesPerInterrupt { get; }

        /// <summary>
        /// Isr Jitter
        /// </summary>
        public ParamStatsVM IsrJitter { get; }

        /// <summary>
        /// Isr Average
        /// </summary>
        public ParamStatsVM IsrAvg { get; }

        /// <summary>
        /// Slot 0
        /// </summary>
        public ParamStatsVM Slot0 { get; }

        /// <summary>
        /// Slot 1
        /// </summary>
        public ParamStatsVM Slot1 { get; }

        /// <summary>
        /// Slot 2
        /// </summary>
        public ParamStatsVM Slot2 { get; }

        /// <summary>
        /// Slot 3
        /// </summary>
        public ParamStatsVM Slot3 { get; }

        /// <summary>
        /// Used to select which slot for the slice to monitor
        /// </summary>
        public IParameterVM SlotSliceIndex { get; }

        /// <summary>
        /// Slot Slice Index's current selection
        /// </summary>
        public ParamStatsVM SlotSlice { get; }

        /// <summary>
        /// Time in Foreground
        /// </summary>
        public ParamStatsVM FgTime { get; }

        /// <summary>
        /// Foreground Rate
        /// </summary>
        public ParamStatsVM FgRate { get; }
        #endregion


        #region IDisposable

        /// <summary>
        ///     Disposes of resources used by this instance.
        /// </summary>
        /// <param name="disposing">
        ///     true to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls find m_disposed set and return without touching the view models again.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Removes the handler added in the constructor, so the node no longer raises
                    // HasFullAccess changes on a disposed view model.
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    IsrOverruns.Dispose();
                    CyclesPerInterrupt.Dispose();
                    IsrJitter.Dispose();
                    IsrAvg.Dispose();
                    Slot0.Dispose();
                    Slot1.Dispose();
                    Slot2.Dispose();
                    Slot3.Dispose();
                    SlotSliceIndex.Dispose();
                    SlotSlice.Dispose();
                    FgTime.Dispose();
                    FgRate.Dispose();

                    // The statistics page view models are disposed in the same order as their
                    // property declarations.
                    BadChecksumCntDiag.Dispose();
                    FragCntDiag.Dispose();
                    StrayCntDiag.Dispose();
                    OverrunCntDiag.Dispose();
                    BadChecksumCntApp.Dispose();
                    FragCntApp.Dispose();
                    StrayCntApp.Dispose();
                    OverrunCntApp.Dispose();
                    BadSequenceCntApp.Dispose();
                    TxOverrunCntApp.Dispose();
                    RxOverrunCntApp.Dispose();
                    RxFifoOverrunCntApp.Dispose();
                    RxFifoMaxApp.Dispose();
                    RxBufferMaxApp.Dispose();
                    TxBufferMaxApp.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        ///     Disposes of resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup path and suppresses finalization, since all release work
            // has already been done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable
    }
}
