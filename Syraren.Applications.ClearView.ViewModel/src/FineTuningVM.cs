/*
 * Builds a view model for a motor's fine-tuning settings. It holds a parameter view model for the
 * fine-tune step, a field view model for the EnableFineTuning bit in the drive mode flags, and the
 * allowed range read from the node's tuning adjuster. The constructor rejects a null node, and
 * also rejects any node that is not EtherCAT or IP unless the software-developer setting is on.
 * Dispose releases the two child view models.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class FineTuningVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private bool m_disposed;

        /// <summary>
        /// Binds to the network tree's active node and the shared factory instances.
        /// </summary>
        public FineTuningVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        internal FineTuningVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            else if (!(node is IEcNode) && !(node is IIpNativeNode) && !(node is IIpNode) && !ClearView.Instance.Settings.SoftwareDeveloper())
            {
                throw new NotSupportedException("Window not supported for non-EC/IP motors.");
            }

            // Only Item2 of the factory result is kept, and it may be null.
            DriveFineTune = paramVmFactory.TryCreate(node, ParameterKeys.DriveFineTune, ParamNameFormat.DisplayLong, null, null, null, null).Item2;
            FineTuneField = fieldVmFactory.Create(node, ParameterKeys.ConfigTune, "EnableFineTuning", null);
            // Both bounds stay null when the node has no tuning adjuster.
            FineTuneMax = node.TuningAdjuster?.FineTuneMax;
            FineTuneMin = node.TuningAdjuster?.FineTuneMin;
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds>()
        {
            sFndCLIWrapper.cliNodeIds.NODEID_CS,
            sFndCLIWrapper.cliNodeIds.NODEID_EC,
            sFndCLIWrapper.cliNodeIds.NODEID_IP,
            sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE
        };

        public IParameterVM DriveFineTune { get; }

        public IFieldVM FineTuneField { get; }

        public int? FineTuneMax { get; }

        public int? FineTuneMin { get; }

        /// <summary>
        /// Runs its cleanup only once; a repeat call, or a call with disposing false, only leaves
        /// the flag set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    DriveFineTune?.Dispose();
                    FineTuneField.Dispose();
                }

                // Note disposing has been done.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
    }
}
