/*
 * Backs the move-done, in-range and foldback screen, and maps each connection type onto one shared
 * set of parameter view models. EtherCAT nodes read four numeric parameters by index, IP-native
 * nodes read four named parameters, and plain IP nodes read three parameters plus one field. The
 * IsIpNative and IsIp flags tell the view which layout applies. The foldback, move-done and
 * velocity-compensator view models are built the same way for every node kind. Dispose releases
 * every view model the constructor created.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MoveFoldbackVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private bool m_disposed;

        public MoveFoldbackVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance, ParamVMFactory.Instance)
        { }

        public MoveFoldbackVM(INode node, IFieldVMFactory fieldVmFactory, IParamVMFactory paramVmFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // Each branch requires all of its inputs; if any one is missing, it throws
            // InvalidOperationException instead of building a partial screen.
            if (node is IEcNode ecNode)
            {
                // The four EtherCAT parameters are read at subindex 0 as double parameters and are
                // shown with the factory's default naming.
                if (!ecNode.TryGetParam(0x6067u, 0u, out Model.Parameters.EtherCAT.IEcParameter<double> inRangeWindow) ||
                    !ecNode.TryGetParam(0x6068u, 0u, out Model.Parameters.EtherCAT.IEcParameter<double> inRangeWindowTime) ||
                    !ecNode.TryGetParam(0x606Du, 0u, out Model.Parameters.EtherCAT.IEcParameter<double> inRangeVelocity) ||
                    !ecNode.TryGetParam(0x606Eu, 0u, out Model.Parameters.EtherCAT.IEcParameter<double> inRangeVelocityTime))
                {
                    throw new InvalidOperationException("Required parameters are not present");
                }

                this.InRangeWindow = paramVmFactory.Create(ecNode, inRangeWindow);
                this.InRangeWindowTime = paramVmFactory.Create(ecNode, inRangeWindowTime);
                this.InRangeVelocity = paramVmFactory.Create(ecNode, inRangeVelocity);
                this.InRangeVelocityTime = paramVmFactory.Create(ecNode, inRangeVelocityTime);
                this.IsIpNative = false;
                this.IsIp = false;
            }
            else if (node is IIpNativeNode ipNode) 
            {
                // On IP-native nodes the in-range window is backed by the int InRangeWindow
                // parameter, while the other three are double parameters.
                if (!ipNode.TryGetParam(ParameterKeys.InRangeWindow, out Model.Parameters.INodeParameter<int> inRangeWindow) ||
                    !ipNode.TryGetParam(ParameterKeys.VelocityWindowTimerLimit, out Model.Parameters.INodeParameter<double> inRangeWindowTime) ||
                    !ipNode.TryGetParam(ParameterKeys.InRangeVelocity, out Model.Parameters.INodeParameter<double> inRangeVelocity) ||
                    !ipNode.TryGetParam(ParameterKeys.MoveDoneVerifyTimeNative, out Model.Parameters.INodeParameter<double> inRangeVelocityTime))
                {
                    throw new InvalidOperationException("Required parameters are not present");
                }

                this.InRangeWindow = paramVmFactory.Create(ipNode, inRangeWindow, null,
                    nameFormat: ParamNameFormat.DisplayLong);
                this.InRangeWindowTime = paramVmFactory.Create(ipNode, inRangeWindowTime,
                    null, nameFormat: ParamNameFormat.DisplayLong);
                this.InRangeVelocity = paramVmFactory.Create(ipNode, inRangeVelocity,
                    null, nameFormat: ParamNameFormat.DisplayLong);
                this.InRangeVelocityTime = paramVmFactory.Create(ipNode, inRangeVelocityTime,
                    null, nameFormat: ParamNameFormat.DisplayLong);

                this.IsIpNative = true;
                this.IsIp = false;
            }
            else if(node is IIpNode normalIpNode)
            {
                // Plain IP nodes need ConfigTune to expose a UseVelocityController field; only
                // its presence is checked here, and VelCompensator below is built from the same
                // field.
                if(!normalIpNode.TryGetParam(ParameterKeys.InRangeWindow, out Model.Parameters.INodeParameter<int> inRangeWindow) ||
                    !normalIpNode.TryGetParam(ParameterKeys.MoveDoneTc, out Model.Parameters.INodeParameter<double> inRangeWindowTime) ||
                    !normalIpNode.TryGetParam(ParameterKeys.InRangeVelocity, out Model.Parameters.INodeParameter<double> inRangeVelocity) ||
                    !normalIpNode.TryGetField(ParameterKeys.ConfigTune, "UseVelocityController", out var useVelocityCompensation))
                {
                    throw new InvalidOperationException("Required parameters are not present");
                }

                this.InRangeWindow = paramVmFactory.Create(normalIpNode, inRangeWindow, null,
                    nameFormat: ParamNameFormat.DisplayLong);
                this.InRangeWindowTime = paramVmFactory.Create(normalIpNode, inRangeWindowTime,
                    "Settled Verify Time", nameFormat: ParamNameFormat.DisplayLong);
                // Plain IP nodes have no separate velocity time, so both properties refer to the
                // same view model instance, labelled "Settled Verify Time".
                this.InRangeVelocityTime = this.InRangeWindowTime;
                this.InRangeVelocity = paramVmFactory.Create(normalIpNode, inRangeVelocity,
                    "Velocity Window", nameFormat: ParamNameFormat.DisplayLong);

                // Exactly one connection flag is true for an IP node, and both stay false for
                // EtherCAT.
                this.IsIpNative = false;
                this.IsIp = true;
            }
            else
            {
                throw new ArgumentException("MoveFoldbackVM did not have required parameters.");
            }

            (_, FoldbackEnabled) = fieldVmFactory.TryCreate(node, ParameterKeys.ConfigApp,
                "FoldbackMoveDone");

            (_, Foldback) = paramVmFactory.TryCreate(node, ParameterKeys.TorqueFoldback, 
                ParamNameFormat.DisplayLong, null, "Torque", "% of Peak Rated Torque", "% of Peak Rated Torque");

            (_, MoveDoneTime) = paramVmFactory.TryCreate(node, ParameterKeys.MoveDoneTc, 
                ParamNameFormat.DisplayLong, null, "Move Done Verify Time", null, null);

            // Unlike the calls above, this uses Create rather than TryCreate.
            this.VelCompensator = fieldVmFactory.Create(node, ParameterKeys.ConfigTune,
                "UseVelocityController");
        }

        /// <summary>
        /// A new list is built on every read; unlike the input-filter dialog, it includes the plain
        /// IP root node.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
            new List<cliNodeIds>
            {
                cliNodeIds.NODEID_EC,
                cliNodeIds.NODEID_IP,
                cliNodeIds.NODEID_IP_NATIVE,
            };

        public bool IsIpNative { get; }

        public bool IsIp { get; }

        public IFieldVM VelCompensator { get; }

        public IFieldVM FoldbackEnabled { get; }

        public IParameterVM Foldback { get; }

        public IParameterVM InRangeWindow { get; }

        public IParameterVM InRangeWindowTime { get; }

        public IParameterVM InRangeVelocity { get; }

        public IParameterVM InRangeVelocityTime { get; }

        public IParameterVM MoveDoneTime { get; }

        /// <summary>
        /// Disposes each view model property in turn; m_disposed makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    this.VelCompensator.Dispose();
                    this.FoldbackEnabled.Dispose();
                    this.Foldback.Dispose();
                    this.MoveDoneTime.Dispose();
                    this.InRangeWindow.Dispose();
                    this.InRangeWindowTime.Dispose();
                    this.InRangeVelocity.Dispose();
                    this.InRangeVelocityTime.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
