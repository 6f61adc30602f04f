/*
 * Keeps the startup screen's single status line in step with the network tree. Each network state
 * is looked up in a fixed table of messages, and a state missing from the table shows the default
 * searching message. The constructor subscribes to the tree's two change events and then reads the
 * active network's current state on a thread-pool task, so the text is right even if no event
 * arrives. A tree left with no networks resets the text to the default. Dispose detaches both
 * handlers from the tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class StartupMessageVM : ObservableObject
    {
        private readonly CancellationToken m_token;
        private readonly INetworkTree m_networkTree;
        private const string DEFAULT_MESSAGE = "Searching For ClearPath System...";

        /// <summary>
        /// Parameterless form for construction from the view; it uses the application's shared
        /// network tree.
        /// </summary>
        public StartupMessageVM()
            : this(ClearView.Instance.NetworkTree)
        {

        }

        /// <summary>
        /// Each lookup falls back to DEFAULT_MESSAGE when a state is absent here. ClearNetScanning
        /// maps to that same text explicitly.
        /// </summary>
        private readonly Dictionary<NetworkStateEnum, string> m_networkStateToMessage = new Dictionary<NetworkStateEnum, string>()
        {
            { NetworkStateEnum.NoConnection, "ClearPath System connected (IR Converter detected)\nbut unable to establish communication.\n\nCheck bus power (including the Power Strips/Power\nHubs) and 12-75VDC logic power. Ensure connectors\nare properly seated." },
            { NetworkStateEnum.LoadingParameterDefinitions, "ClearPath System Found: Loading..." },
            { NetworkStateEnum.Resetting, "ClearPath System Found: Resetting..." },
            { NetworkStateEnum.Sending, "SENDING" },
            { NetworkStateEnum.NoNetController, "NO NET CONTROLLER" },
            { NetworkStateEnum.TestingCommunication, "ClearPath System Found: Testing Communication..." },
            { NetworkStateEnum.PortNotClosed, "Specified port not available or in use." },
            { NetworkStateEnum.ReparsingParameterDefinitions, "ONLINE NO TEST" },
            { NetworkStateEnum.FlashMode, "FLASH MODE" },
            { NetworkStateEnum.ClearNetScanning, DEFAULT_MESSAGE },
            { NetworkStateEnum.BaudRateFailed, "ClearPath System Found: Unsupported Baud Rate" },
            { NetworkStateEnum.BaudChanging, "BAUD CHANGING" },
            { NetworkStateEnum.ClearPathMc, "ClearPath-MC or -SD motor detected. Use the MSP application to interact with this motor." },
            { NetworkStateEnum.EtherCatMaxNumDrivesReached, "Too many ClearPath-EC or -SC motors detected" },
        };
        /// <summary>
        /// Starting at the default means Message has text before the first state lookup.
        /// </summary>
        private string m_message = DEFAULT_MESSAGE;
        
        public StartupMessageVM(INetworkTree networkTree)
        {
            m_networkTree = networkTree;
            m_networkTree.NetworkChanged.AddHandler(NetworkTree_NetworkChanged);
            m_networkTree.NetworkTreeChanged.AddHandler(NetworkTree_NetworkTreeChanged);
            // The token comes from the tree's cancellation source. If it is cancelled before the
            // task below starts, the initial state read is skipped.
            m_token = m_networkTree.CancelTokenSource.Token;

            Task.Run(() =>
                {
                    // With no active network yet, the message stays at its default until an event
                    // updates it.
                    if (m_networkTree.ActiveNetwork != null)
                    {
                        Message = m_networkStateToMessage.TryGetValue(m_networkTree.ActiveNetwork.NetState, out string message)
                                    ? message : DEFAULT_MESSAGE;
                    }
                }, m_token);
        }

        private void NetworkTree_NetworkChanged(object sender, NetworkChangedEventArgs e)
        {
            // Uses the state of the port carried in the event arguments, not a fresh read of the
            // tree.
            Message = m_networkStateToMessage.TryGetValue(e.Port.NetState, out string message) 
                      ? message : DEFAULT_MESSAGE;
        }

        private void NetworkTree_NetworkTreeChanged(object sender, EventArgs e)
        {
            // Only an empty tree changes the text. Adding networks, or removing some while others
            // remain, leaves the last message in place.
            if (m_networkTree.Networks.Count == 0)
            {
                Message = DEFAULT_MESSAGE;
            }
        }

        public string Message
        {
            get => m_message;
            // Tells nullable analysis that m_message is non-null after the setter runs.
            [MemberNotNull(nameof(m_message))]
            private set => SetProperty(ref m_message, value);
        }


        /// <summary>
        /// Removing the handlers stops the tree's events from calling into a disposed instance,
        /// since the events hold references to these methods.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                m_networkTree.NetworkChanged.RemoveHandler(NetworkTree_NetworkChanged);
                m_networkTree.NetworkTreeChanged.RemoveHandler(NetworkTree_NetworkTreeChanged);
            }
        }
    }
}
