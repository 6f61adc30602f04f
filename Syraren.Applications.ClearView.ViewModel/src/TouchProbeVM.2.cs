using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>Provides a <see cref="ObservableObject"/> which allows
    /// access to the <see cref="sFndCLIWrapper.ParameterKeys.TouchProbeFunction"/>,
    /// <see cref="sFndCLIWrapper.ParameterKeys.TouchProbeStatus"/>,
    /// <see cref="sFndCLIWrapper.ParameterKeys.TouchProbePos1Value"/> and
    /// <see cref="sFndCLIWrapper.ParameterKeys.TouchProbeNeg1Value"/> ethercat
    /// parameters.</summary>
    public class TouchProbeVM 
        : ObservableObject
        , IRebindToActiveNode
    {
        #region Constructor 

        public TouchProbeVM() : this(ClearView.Instance.NetworkTree.ActiveNode)
        {
        }

        public TouchProbeVM(INode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (node.HardwarePlatform != sFndCLIWrapper.cliMNOptionReg._hwPlatforms.DTEtherCAT)
                throw new ArgumentException("The node is not an EtherCAT node.", nameof(node));

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbeFunction, 0, out IEcParameter<double> pTouchProbeFunction))
                TouchProbeFunction = new EcParamEmptyVM();
            else
                TouchProbeFunction = EcParamVmFactory.Instance.Create(node, pTouchProbeFunction);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbeStatus, 0, out IEcParameter<double> pTouchProbeStatus))
                TouchProbeStatus = new EcParamEmptyVM();
            else
                TouchProbeStatus = EcParamVmFactory.Instance.Create(node, pTouchProbeStatus);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbePos1Value, 0, out IEcParameter<double> pTouchProbe1PosVal))
                TouchProbe1PosVal = new EcParamEmptyVM();
            else
                TouchProbe1PosVal = EcParamVmFactory.Instance.Create(node, pTouchProbe1PosVal);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbeNeg1Value, 0, out IEcParameter<double> pTouchProbe1NegVal))
                TouchProbe1NegVal = new EcParamEmptyVM();
            else
                TouchProbe1NegVal = EcParamVmFactory.Instance.Create(node, pTouchProbe1NegVal);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbePos2Value, 0, out IEcParameter<double> pTouchProbe2PosVal))
                TouchProbe2PosVal = new EcParamEmptyVM();
            else
                TouchProbe2PosVal = EcParamVmFactory.Instance.Create(node, pTouchProbe2PosVal);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbeNeg2Value, 0, out IEcParameter<double> pTouchProbe2NegVal))
                TouchProbe2NegVal = new EcParamEmptyVM();
            else
                TouchProbe2NegVal = EcParamVmFactory.Instance.Create(node, pTouchProbe2NegVal);


            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbe1PosCount, 0, out IEcParameter<double> pTouchProbe1PosCnt))
                TouchProbe1PosCnt = new EcParamEmptyVM();
            else
                TouchProbe1PosCnt = EcParamVmFactory.Instance.Create(node, pTouchProbe1PosCnt);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbe1NegCount, 0, out IEcParameter<double> pTouchProbe1NegCnt))
                TouchProbe1NegCnt = new EcParamEmptyVM();
            else
                TouchProbe1NegCnt = EcParamVmFactory.Instance.Create(node, pTouchProbe1NegCnt);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbe2PosCount, 0, out IEcParameter<double> pTouchProbe2PosCnt))
                TouchProbe2PosCnt = new EcParamEmptyVM();
            else
                TouchProbe2PosCnt = EcParamVmFactory.Instance.Create(node, pTouchProbe2PosCnt);

            if (!((IEcParamCollection)node).TryGetParam(ParameterKeys.TouchProbe2NegCount, 0, out IEcParameter<double> pTouchProbe2NegCnt))
                TouchProbe2NegCnt = new EcParamEmptyVM();
            else
                TouchProbe2NegCnt = EcParamVmFactory.Instance.Create(node, pTouchProbe2NegCnt);
        }
        #endregion Constructor 

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbeFunction"/>.</summary>
        public IEcParameterVM TouchProbeFunction { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbeStatus"/>.</summary>
        public IEcParameterVM TouchProbeStatus { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbePos1Value"/>.</summary>
        public IEcParameterVM TouchProbe1PosVal { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbeNeg1Value"/>.</summary>
        public IEcParameterVM TouchProbe1NegVal { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbePos2Value"/>.</summary>
        public IEcParameterVM TouchProbe2PosVal { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbeNeg2Value"/>.</summary>
        public IEcParameterVM TouchProbe2NegVal { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbe1PosCount"/>.</summary>
        public IEcParameterVM TouchProbe1PosCnt { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbe1NegCount"/>.</summary>
        public IEcParameterVM TouchProbe1NegCnt { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbe2PosCount"/>.</summary>
        public IEcParameterVM TouchProbe2PosCnt { get; }

        /// <summary>Gets the view model for the <see cref="IEcParameter{T}"/>
        /// <see cref="ParameterKeys.TouchProbe2NegCount"/>.</summary>
        public IEcParameterVM TouchProbe2NegCnt { get; }

        #region IDisposable Support

        /// <summary>Releases managed and unmanaged resources associated with this
        /// <see cref="ObservableObject"/>.</summary>
        /// <param name="disposing">
        /// <see langword="true"/> to release managed and unmanaged resources;
        /// or <see langword="false"/> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    TouchProbeFunction.Dispose();
                    TouchProbeStatus.Dispose();
                    TouchProbe1PosVal.Dispose();
                    TouchProbe1NegVal.Dispose();
                    TouchProbe2PosVal.Dispose();
                    TouchProbe2NegVal.Dispose();
                    TouchProbe1PosCnt.Dispose();
                    TouchProbe1NegCnt.Dispose();
                    TouchProbe2PosCnt.Dispose();
                    TouchProbe2NegCnt.Dispose();
                }
            }
        }
        #endregion
    }
}
