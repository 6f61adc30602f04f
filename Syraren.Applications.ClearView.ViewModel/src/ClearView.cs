/*
 * Holds the single application model: the network tree, persisted application settings, the
 * sound-event helper and, when a WPF application is running, a global emergency-stop key binding.
 * The constructor loads settings first because the Settings property reads them, then creates the
 * tree, subscribes to its events and starts tree configuration on a background task it does not
 * wait for. Active-node changes rebuild the sound-event helper and may write a step-direction bit
 * on the new node; network changes may select a default node. OnShutdown undoes the setup under
 * the same lock NetworkTree reads under.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Sounds;
using Syraren.Utilities.Persistence;
using TM = Syraren.Utilities.MvvmToolKit.ThreadingManager;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class ClearView
    {
        /// <summary>
        /// Backs the Settings property, so it is created before anything in the constructor reads
        /// Settings.
        /// </summary>
        private readonly IPersistenceManager<PersistentAppSettings> m_persistence;
        private readonly object m_lock = new object();

        private readonly INetworkTree m_networkTree;
        private SoundEvents m_soundEvents;
        private EStopAll m_estopAll;
        private KeyBinding m_estopAllBinding;



        private ClearView()
        {
            var factory = Utilities.Persistence.PersistenceManagerFactory.Instance(App.LogFolder);
            m_persistence = factory.Create<PersistentAppSettings>(App.AppName, "");
            // Expert mode is decided once, at construction, from the persisted settings.
            RuntimeAppSettings.Instance.ExpertMode = Settings.SoftwareDeveloper();
            m_networkTree = new Model.Networks.NetworkTree();
            m_networkTree.NetworkChanged.AddHandler(NetworkTree_NetworkChanged);
            m_networkTree.ActiveNodeChanged.AddHandler(NetworkTree_ActiveNodeChanged);
            // Runs on the thread pool and the constructor does not wait for it, so the
            // NetworkTreeVM below can be created before configuration finishes.
            var task = Task.Run(() =>
            {
                var portSet = Settings.PortSettings.PortNames;
                m_networkTree.ConfigureNetworkTree(portSet);
            });

            m_soundEvents = new SoundEvents(NetworkTree, Settings); 
            //There should not be a problem with this event handler referring to the weak events class
            // because this object is a singleton pattern and never dies until the class
            // is closed.
            m_networkTree.ActiveNodeChanged.AddHandler((s, e) =>
            {
                m_soundEvents.Dispose();
                m_soundEvents = new SoundEvents(NetworkTree, Settings);
            });

            //This part requires WPF. Does not run in XUnit tests.
            if (Application.Current != null)
            {
                // Binds the command to EStopAll.PromptGestureAlt and registers the binding in the
                // global collection that OnShutdown clears.
                m_estopAll = new EStopAll(
                    EventCollection.Instance, m_networkTree);
                m_estopAllBinding = new KeyBinding
                {
                    Command = m_estopAll,
                    Gesture = EStopAll.PromptGestureAlt
                };
                GlobalKeyBinding.Bindings.Add(m_estopAllBinding);
            }

            NetworkTreeVM = new NetworkTreeVM(m_networkTree);
        }

        /// <summary>
        /// Reads under m_lock, so a caller blocks while OnShutdown holds the lock.
        /// </summary>
        public INetworkTree NetworkTree
        {
            get
            {
                lock (m_lock)
                {
                    return m_networkTree;
                }
            }
        }

        public NetworkTreeVM NetworkTreeVM
        {
            get;
        }

        public PersistentAppSettings Settings
        {
            get
            {
                return m_persistence.Persisted;
            }
        }

        /// <summary>
        /// Created on first access to the class; App's constructor triggers it right after its own
        /// startup.
        /// </summary>
        public static ClearView Instance
        {
            get;
        } = new ClearView();

        public void OnShutdown()
        {
            lock (m_lock)
            {
                if (Application.Current != null)
                {
                    //This needs to be on the same thread that the event handlers were added on to remove them.
                    m_estopAll = null;
                    // Copied to a local because the field is set to null just below, before the
                    // queued dispatcher call runs.
                    var estopAllBinding = m_estopAllBinding;
                    if (estopAllBinding != null)
                    {
                        // Queued with InvokeAsync so the command is cleared on the dispatcher's
                        // thread without blocking shutdown.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            estopAllBinding.Command = null;
                        });
                    }
                    // Clears every global binding, not only the emergency-stop one.
                    GlobalKeyBinding.Bindings.Clear();
                }
                m_estopAllBinding = null;
                NetworkTreeVM.Dispose();
                // Both handlers are detached before the tree is disposed.
                m_networkTree.NetworkChanged.RemoveHandler(NetworkTree_NetworkChanged);
                m_networkTree.ActiveNodeChanged.RemoveHandler(NetworkTree_ActiveNodeChanged);
                m_networkTree.Dispose(); 

                //Get our sound events all nice and closed out.
                m_soundEvents.Dispose();

                //Stop monitoring our settings files.
                m_persistence.Dispose();
            }
        }

        /// <summary>
        /// Example: a port reporting net number 2 while Networks.Count is 2 returns at once.
        /// Otherwise, when the active network is missing or offline, or no node is active, and the
        /// tree is not resetting a node, node (0, 0) is requested through ActiveNodeSetOrDefault.
        /// </summary>
        private void NetworkTree_NetworkChanged(object sender, NetworkChangedEventArgs e)
        {
            int networkCount = (int)e.Port.GetCliIPort().NetNumber();
            if (networkCount >= m_networkTree.Networks.Count) return;

            // Comparing Online with true also covers a null active network.
            if (m_networkTree.ActiveNetwork?.Online != true || m_networkTree.ActiveNode == null)
            {
                if (!m_networkTree.NodeResetting)
                {
                    m_networkTree.ActiveNodeSetOrDefault(0, 0);
                }
            }
        }

        /// <summary>
        /// Writes "0x20" to the step-direction routing bit field only when every check holds: a
        /// node is active, it is not EtherCAT, its NetWatchdog field exists with value 1, and the
        /// bit-field parameter is found. Any exception from the checks or the write is swallowed so
        /// node switching carries on.
        /// </summary>
        private void NetworkTree_ActiveNodeChanged(object sender, EventArgs e)
        {
            try
            {
                var node = m_networkTree.ActiveNode;
                //If this is a step and direction node, with NetWatchdog in step mode, set the step bit.
                if (node != null && 
                    !node.IsEtherCat && 
                    node.TryGetField(sFndCLIWrapper.ParameterKeys.ClearCore_NetWatchdog,
                                     "NetWatchdog", out var nwc) &&
                    nwc != null && nwc.Value == 1u &&
                    node.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.ClearCore_BitField_EnableRouteIOStepDirCommInputToPins,
                        out var stepDirPinFunc))
                {
                    var network = m_networkTree.ActiveNetwork;

                    // A null network fails this comparison and takes the direct-write branch.
                    if (network?.NetworkSource == sFndCLIWrapper.cliNodeNetSource.EthernetEip)
                    {
                        //Sets and restores access levels so users will not beable to accidently change what mode
                        //the node is in.
                        var curLvl = node.NodeAccessLevel.Current;
                        node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(sFndCLIWrapper.cliNodeAccessLevel.Diagnostic);
                        try
                        {
                            stepDirPinFunc?.ValueSetRequest("0x20");
                        }
                        finally
                        {
                            // Restores the level saved before the change, even when the write
                            // throws.
                            node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(curLvl);
                        }
                    }
                    else //Default is to assume usb.
                    { 
                        stepDirPinFunc?.ValueSetRequest("0x20");
                    }
                }
            }
            catch //Ignore
            {

            }
        }
    }
}
