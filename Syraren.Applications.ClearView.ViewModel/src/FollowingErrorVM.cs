/*
 * Backs the following-error screen by wrapping the drive's following-error window and timeout
 * parameters, whichever kind of node is active. The window value also acts as the on/off switch
 * for the shutdown. Writing the off value disables it, and writing back the last remembered real
 * window turns it on again. A listener on the window parameter keeps that remembered value current
 * and re-raises the dependent properties. A second listener on the active command resolution keeps
 * the one-eighth-revolution warning current.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class FollowingErrorVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Raw window parameter; it may hold an int or a double parameter, so reads and writes go
        /// through GetFollowingErrorWindow and SetFollowingErrorWindow.
        /// </summary>
        private IParameterBase m_followingErrorWindow;
        private IParameter<int> m_activeCmdRes;
        /// <summary>
        /// Last window value that was not the off value, restored when the shutdown is switched
        /// back on.
        /// </summary>
        private double m_windowValueBeforeDisabled;
        private bool m_disposed;

        public FollowingErrorVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        { }

        /// <summary>
        /// Only EtherCAT and IP-native nodes are handled; any other node reaches the final else and
        /// throws. When a parameter is absent, a ParamEmptyVM placeholder is used so both public
        /// parameter properties are never null.
        /// </summary>
        public FollowingErrorVM(INode node, IParamVMFactory paramVmFactory)
        {

            if (node is IEcNode ecNode)
            {
                IsIpNative = false;
                // On EtherCAT the window is read from object 0x6065 and the timeout from 0x6066 at
                // subindex 0, matching the numbers quoted in ShutdownText.
                if (!ecNode.TryGetParamBase(0x6065u, 0u, out m_followingErrorWindow))
                {
                    FollowingErrorWindow = new ParamEmptyVM("Following Error Window (cnts)");
                }
                else
                {
                    FollowingErrorWindow = paramVmFactory.Create(ecNode, (IEcParameterBase)m_followingErrorWindow);
                }
                if (!ecNode.TryGetParamBase(0x6066u, 0u, out IEcParameterBase followingErrorTimeOut))
                {
                    FollowingErrorTimeOut = new ParamEmptyVM("Following Error Time Out (ms)");
                }
                else
                {
                    FollowingErrorTimeOut = paramVmFactory.Create(ecNode, followingErrorTimeOut);
                }
            }
            else if (node is IIpNativeNode ipNode)
            {
                IsIpNative = true;
                if (!ipNode.TryGetParamBase(ParameterKeys.TrackingErrorLimit, out m_followingErrorWindow))
                {
                    FollowingErrorWindow = new ParamEmptyVM("Following Error Window (cnts)");
                }
                else
                {
                    FollowingErrorWindow = paramVmFactory.Create(ipNode, (INodeParameterBase)m_followingErrorWindow, "Following Error Window", null, null, null, ParamNameFormat.DisplayLong);
                }

                if (!ipNode.TryGetParamBase(ParameterKeys.FollowingErrorTimeOut, out INodeParameterBase followingErrorTimeOut))
                {
                    FollowingErrorTimeOut = new ParamEmptyVM("Following Error Time Out (ms)");
                }
                else
                {
                    FollowingErrorTimeOut = paramVmFactory.Create(ipNode, followingErrorTimeOut, null, null, null, null, ParamNameFormat.DisplayLong);
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(node));
            }

            node.TryGetParam(ParameterKeys.StepResActive, out m_activeCmdRes);
            // Seeds the remembered window with a quarter of the command resolution, using integer
            // division before conversion to double. With no resolution parameter this gives 51200
            // / 4 = 12800 counts.
            m_windowValueBeforeDisabled = (m_activeCmdRes?.Value ?? 51200) / 4;
            // Runs after seeding so a real current window replaces the default; if the shutdown is
            // already off, the default is kept.
            UpdateCntsBeforeDisable();
            // Handlers are attached last, after every field is set, and Dispose removes them.
            m_activeCmdRes?.ValueChanged.AddHandler(ActiveCmdRes_ValueChanged);
            m_followingErrorWindow?.ValueChanged.AddHandler(this.FollowingErrorWindow_ValueChanged);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            get
            {
                // A new list is built on every read.
                return new List<cliNodeIds>
                {
                    cliNodeIds.NODEID_EC,
                    cliNodeIds.NODEID_IP_NATIVE,
                };
            }
        }

        /// <summary>
        /// Raised by the parameter itself, so this covers changes from the drive as well as writes
        /// made through ShutdownEnabled.
        /// </summary>
        private void FollowingErrorWindow_ValueChanged(object sender, EventArgs args)
        {
            this.UpdateCntsBeforeDisable();
            this.OnPropertyChanged(nameof(this.ShowMinFollowingErrorWindowWarning));
            this.OnPropertyChanged(nameof(this.ShutdownEnabled));
        }

        /// <summary>
        /// Returns null when no window parameter exists or when it is neither an int nor a double
        /// parameter.
        /// </summary>
        private double? GetFollowingErrorWindow()
        {
            if (this.m_followingErrorWindow is IParameter<int> window32)
            {
                return window32.Value;
            }
            if (this.m_followingErrorWindow is IParameter<double> window64)
            {
                return window64.Value;
            }
            return null;
        }

        private void SetFollowingErrorWindow(double value)
        {
            if (this.m_followingErrorWindow is IParameter<int> window32)
            {
                window32.ValueSetRequest((int)value);
            }
            else if (this.m_followingErrorWindow is IParameter<double> window64)
            {
                window64.ValueSetRequest(value);
            }
        }

        /// <summary>
        /// The disabled marker differs by connection: 0 on IP-native nodes and uint.MaxValue
        /// (4294967295) on EtherCAT.
        /// </summary>
        private double FollowingErrorOffValue => IsIpNative ? 0 : uint.MaxValue;

        private void UpdateCntsBeforeDisable()
        {
            // if we aren't currently disabled, save the last thing to not be disabled
            if (this.GetFollowingErrorWindow() != this.FollowingErrorOffValue)
            {
                m_windowValueBeforeDisabled = this.GetFollowingErrorWindow() ?? m_windowValueBeforeDisabled;
            }
        }

        public bool ShutdownEnabled
        {
            get => this.GetFollowingErrorWindow() != this.FollowingErrorOffValue;
            // Setting true when the shutdown is already on does nothing, so the current window is
            // not overwritten. No change notification is raised here; it comes from
            // FollowingErrorWindow_ValueChanged once the parameter reports its new value.
            set
            {
                if (value && this.GetFollowingErrorWindow() == this.FollowingErrorOffValue)
                {
                    this.SetFollowingErrorWindow(m_windowValueBeforeDisabled);
                }
                else if (!value)
                {
                    this.SetFollowingErrorWindow(this.FollowingErrorOffValue);
                }
            }
        }

        public IParameterVM FollowingErrorWindow { get; }

        public IParameterVM FollowingErrorTimeOut { get; }

        private void ActiveCmdRes_ValueChanged(object sender, EventArgs args)
        {
            this.OnPropertyChanged(nameof(this.OneEighthRev));
            this.OnPropertyChanged(nameof(this.ShowMinFollowingErrorWindowWarning));
        }

        /// <summary>
        /// Returns -1 when the resolution parameter is absent; for example, 51200 counts per
        /// revolution gives 6400.
        /// </summary>
        public int OneEighthRev => (this.m_activeCmdRes == null) ? -1 : this.m_activeCmdRes.Value / 8;

        /// <summary>
        /// A null window reading compares as false, so no warning shows. Because OneEighthRev is -1
        /// without a resolution, the warning then shows only for a negative window.
        /// </summary>
        public bool ShowMinFollowingErrorWindowWarning =>
            (m_followingErrorWindow == null) ? false : GetFollowingErrorWindow() < this.OneEighthRev;

        public string WindowText
        {
            get
            {
                if (!IsIpNative)
                {
                    return "Following Error is defined as the difference between the Position Actual Value(0x6064) and the Position Demand Value(0x6062).";
                }
                return "Following Error is defined as the difference between the Position Actual Value and the Position Demand Value.";
            }
        }

        public string ShutdownText
        {
            get
            {
                if (!IsIpNative)
                {
                    return "A Following Error Shutdown will occur when the Following Error (0x604F) is greater than the Following Error Window (0x6065) for the Following Error Timeout (0x6066).";
                }
                return "A Following Error Shutdown will occur when the Following Error is greater than the Following Error Window for the Following Error Timeout.";
            }
        }

        public bool IsIpNative { get; }

        /// <summary>
        /// Handlers are removed before the fields are cleared so the parameters stop calling back
        /// into this object. m_disposed makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_activeCmdRes?.ValueChanged.RemoveHandler(ActiveCmdRes_ValueChanged);
                    m_followingErrorWindow?.ValueChanged.RemoveHandler(this.FollowingErrorWindow_ValueChanged);
                    this.FollowingErrorWindow.Dispose();
                    this.FollowingErrorTimeOut.Dispose();
                    this.m_followingErrorWindow = null;
                    this.m_activeCmdRes = null;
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
