/*
 * Keeps a startup banner message in step with the network tree's connection state. Handlers on the
 * tree's NetworkChanged and NetworkTreeChanged events map each port's NetState to a fixed text
 * through a dictionary, falling back to a default search message. The constructor also reads the
 * active network's state on a background task, so the banner is correct when it is recreated while
 * a port is already open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Exposes a single bound Message property that the event handlers and the startup task write
    /// to.
    /// </summary>
    public class StartupMessageVM : ObservableObject, IDisposable
    {

        /// <summary>
        /// Shown at start, for states without an entry in the map, and when no networks remain.
        /// </summary>
        private const string DEFAULT_MESSAGE = "Searching for Syraren device...";
#region IDisposable
        private bool m_disposed;
#endregion //IDisposable

        #region Private Fields

        private readonly CancellationToken m_token;
        /// <summary>
        /// Source of both events and of ActiveNetwork; the handlers added in the constructor keep
        /// this view model reachable from the tree until Dispose removes them.
        /// </summary>
        private readonly INetworkTree m_networkTree;

        /// <summary>
        /// Mapping for NetworkState to message
        /// </summary>
        private readonly Dictionary<NetworkState, string> m_networkStateToMessage = new Dictionary<NetworkState, string> {
            {NetworkState.Incommunication, "Syraren device connected, but unable to\nestablish communication.\n\nCheck bus power (including the Power Strips/Power\nHubs) and 12-75VDC logic power. Ensure connectors\nare properly seated."},
            {NetworkState.WarningTestingFailed, "Syraren device found: Loading..."},
            {NetworkState.Resetting, "Syraren device found: Resetting..."},
            {NetworkState.Sending, "SENDING"},
            {NetworkState.NoNetController, "NO NET CONTROLLER"},
            {NetworkState.Testing, "Syraren device found: Testing Communication..."},
            {NetworkState.NoPort, "Specified port not available or in use."},
            {NetworkState.Online, "ONLINE NO TEST"},
            {NetworkState.FlashMode, "FLASH MODE"},
            {NetworkState.Unknown, DEFAULT_MESSAGE},
            {NetworkState.BaudUnsupported, "Syraren device found: Unsupported Baud Rate"},
            {NetworkState.BaudChanging, "BAUD CHANGING"},
            {NetworkState.ConnectedToMotor, "ClearPath-MC or -SD motor detected. Use the MSP application to interact with this motor."},
            {NetworkState.MultipleDevices, "Multiple Syraren devices detected. Select desired devices under File > Preferences"}
        };
        /// <summary>
        /// Starts at the default text, so the banner is not blank before the first event.
        /// </summary>
        private string m_message = DEFAULT_MESSAGE;

        #endregion

        #region 么 Properties

        /// <summary>
        /// Get the text for the startup message
        /// </summary>
        public string Message
        {
            get => m_message;
            // Tells nullable analysis that the setter leaves m_message non-null; SetProperty
            // raises PropertyChanged only when the text actually changes.
            [MemberNotNull(nameof(m_message))]
            private set => SetProperty(ref m_message, value);
        }

        #endregion //ф Properties

        #region Methods (2)
        /// <summary>
        /// Callback function for the NetworkChanged event
        /// </summary>
        /// <param name="sender">The original caller of the event</param>
        /// <param name="e">Any arguments passed with the event</param>
        private void NetworkTree_NetworkChanged(object? sender, NetworkChangedEventArgs e)
        {
            // Uses the state of the port carried by the event, not the tree's active network.
            Message = m_networkStateToMessage.TryGetValue(e.Port.NetState, out var m) ? m : DEFAULT_MESSAGE;
        }

        /// <summary>
        /// Callback function for the NetworkTreeChanged event
        /// </summary>
        /// <param name="sender">The original caller of the event</param>
        /// <param name="e">Any arguments passed with the event</param>
        private void NetworkTree_NetworkTreeChanged(object? sender, EventArgs e)
        {
            // Resets the banner only when the last network is removed. Other tree changes leave
            // the current message in place until a NetworkChanged event arrives.
            if (m_networkTree.Networks.Count == 0)
            {
                Message = DEFAULT_MESSAGE;
            }
        }
        #endregion Methods (2)

        #region 么 Constructors

        /// <summary>
        /// Default constructor so that I dont have to define parameters in the XAML
        /// </summary>
        public StartupMessageVM() : this(ClearView.Instance.NetworkTree)
        { }

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="networkTree">The NetworkTree to operate on</param>
        public StartupMessageVM(INetworkTree networkTree)
        {
            m_networkTree = networkTree;
            // Subscribes before reading the current state, so a change that lands during
            // construction still reaches the banner.
            m_networkTree.NetworkChanged.AddHandler(NetworkTree_NetworkChanged);
            m_networkTree.NetworkTreeChanged.AddHandler(NetworkTree_NetworkTreeChanged);
            m_token = m_networkTree.CancelTokenSource.Token;

            // on load, the page bindings are re-created (thus calling this constructor) but the
            // port isn't changed (or if no prior port was selected at all), so we should
            // account for that change to keep the status line up to date
            _= Task.Run(() =>
            {
                // With no active network the message stays at DEFAULT_MESSAGE.
                var activeNetwork = m_networkTree.ActiveNetwork;
                if (activeNetwork != null)
                {
                    // Runs on the thread pool, so the constructor returns without waiting for the
                    // state lookup.
                    Message = m_networkStateToMessage.TryGetValue(activeNetwork.NetState, out string? m) ? m : DEFAULT_MESSAGE;
                }
            }, m_token);
        }
        #endregion //Constructors

        #region IDisposable

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Removes the NetworkChanged and NetworkTreeChanged handlers.
                    m_networkTree.NetworkChanged.RemoveHandler(NetworkTree_NetworkChanged);
                    m_networkTree.NetworkTreeChanged.RemoveHandler(NetworkTree_NetworkTreeChanged);
                }

                // Set on every first call, so repeat calls do nothing.
                m_disposed = true;
            }
        }

        /// <summary>
        /// IDisposable.Dispose for this class
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        #endregion //IDisposable
    }
}
