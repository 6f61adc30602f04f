/*
 * Builds an application-wide singleton that, on first use, checks for another running copy, opens
 * persisted settings, reads firmware version limits from an XML file, starts a background scan of
 * the configured ports and binds a global emergency-stop key. Its network-tree handlers choose the
 * active device when a network changes and, when the selection changes, write to a flags
 * parameter on the device if its NetWatchdog field is 1. DriveMessageDisplay ages one device error
 * from New to HalfLife to Decayed on a timer. MessageWindowVM exposes and saves the shared message
 * log. FirmwareManager compares the active device's firmware with the per-type limits in the
 * singleton's VersionInfo and publishes flags and a message for binding. OnShutdown must run once
 * at exit to detach handlers and dispose everything the constructor created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Sounds;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.Persistence;
using Syraren.Utilities.RecentFiles;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
	/// <summary>
	/// The only instance is created during type initialization, so the first touch of Instance runs
	/// the whole constructor: the process check, the settings load, the version file read and the
	/// start of the port scan.
	/// </summary>
	public class ClearView
	{

		/// <summary>
		/// The trailing backslash lets a bare file name be appended directly, as the version file
		/// path does below.
		/// </summary>
		public static readonly string CLEARVIEW_INSTALL_PATH = Environment.GetFolderPath( Environment.SpecialFolder.ProgramFilesX86 ) + "\\Syraren\\ClearView 3.0\\";

		/// <summary>
		/// Processes are matched by name only, and the list includes this process, so a count above
		/// one means another copy with the same name is running. Application.Shutdown only requests
		/// exit, so control returns here and the rest of the constructor still runs.
		/// </summary>
		private static void VerifySingleInstance()
		{
			// Verify only a single copy of the app is running
			var processes = Process.GetProcessesByName( Process.GetCurrentProcess().ProcessName );
			if ( processes.Length > 1 )
			{
				MessageBox.Show( "You already have an instance of ClearView running.",
								 "ClearView",
								 MessageBoxButton.OK,
								 MessageBoxImage.None,
								 MessageBoxResult.OK,
								 MessageBoxOptions.ServiceNotification );
				Application.Current.Shutdown();
			}
		}

		public static ClearView Instance { get; } = new ClearView();

		/// <summary>
		/// Owns the settings file. Settings returns its Persisted object, so every read of Settings
		/// goes through this manager until OnShutdown disposes it.
		/// </summary>
		private readonly IPersistenceManager<PersistentAppSettings> m_persistence;
		private readonly INetworkTree m_networkTree;
		private SoundEvents m_soundEvents;
		/// <summary>
		/// The command and its key binding are kept in fields so OnShutdown can dispose the command
		/// and detach it from the binding.
		/// </summary>
		private Node.Commands.NetworkTreeCommand m_estopAll;
		private KeyBinding m_estopAllBinding;
		/// <summary>
		/// Guards the NetworkTree getter and OnShutdown, so a read of NetworkTree waits while
		/// shutdown is in progress.
		/// </summary>
		private readonly object m_lock = new object();

		private ClearView()
		{
			VerifySingleInstance();

			// Settings live under the all-users application data folder. deleteFileOnError makes a
			// fresh settings file when the saved one cannot be read.
			var factory = PersistenceManagerFactory.Instance( Environment.SpecialFolder.CommonApplicationData );
			m_persistence = factory.Create<PersistentAppSettings>( "Syraren.Applications.ClearView", "", deleteFileOnError: true );

			// Set RuntimeAppSettings mode
			RuntimeAppSettings.Instance.ExpertMode = Settings.SoftwareDeveloper() || Settings.SalesMode();

			try
			{
				// A current directory equal to the system folder is taken to mean the designer
				// host. Default VersionSettings are used there instead of reading the file.
				if ( Directory.GetCurrentDirectory() == Environment.GetFolderPath( Environment.SpecialFolder.System ) )
				{
					// Dummy object to pass off to the designer (we don't want to break the designer if we can't find the file)
					TekLogger.LogInfo( "Skipping VersionInfo.xml as we are running from the Visual Studio Designer." );
					VersionInfo = new VersionSettings();
				}
				else
				{
					var versionPath = CLEARVIEW_INSTALL_PATH + "VersionInfo.xml";
					TekLogger.LogInfo( "Searching for VersionInfo.xml at " + versionPath );
					if ( !File.Exists( versionPath ) )
					{
						TekLogger.LogInfo( "VersionInfo.xml not found at " + versionPath + ", instead check to see if we're running out of the Git folder" );
						// The fallback path is three folders above the current directory. If
						// neither path exists, the throw lands in the catch below and the process
						// exits.
						versionPath = "./../../../VersionInfo.xml";
						if ( !File.Exists( versionPath ) )
						{
							TekLogger.LogError( "VersionInfo.xml not found in either source directory!" );
							throw new FileNotFoundException();
						}
					}
					var fileDeserializer = new XmlSerializer<VersionSettings>( versionPath );
					VersionInfo = fileDeserializer.Deserialize();
				}
			}
			catch ( Exception ex )
			{
				TekLogger.LogError( ex );
				System.Windows.MessageBox.Show( "There are important ClearView files that are missing or corrupted!\n\nTo fix this issue please uninstall ClearView then navigate to syraren.example/downloads to download and reinstall the latest version of ClearView.\n\nClick OK to close ClearView.",
												"Files Missing",
												MessageBoxButton.OK,
												MessageBoxImage.Error,
												MessageBoxResult.OK,
												MessageBoxOptions.ServiceNotification );
				// Environment.Exit ends the process at once, so no later code ever sees
				// VersionInfo unset after a failed read.
				Environment.Exit( -1 );
			}

			m_networkTree = new Model.Networks.NetworkTree();
			// Both handlers are attached before the scan starts, so the first NetworkChanged
			// events raised by the scan reach them.
			m_networkTree.NetworkChanged.AddHandler( NetworkTree_NetworkChanged );
			m_networkTree.ActiveNodeChanged.AddHandler( NetworkTree_ActiveNodeChanged );

			// Configure the network tree.
			Task.Run( () =>
					  {
						  // Runs on a thread-pool thread, so the constructor returns before the
						  // scan finishes, and ActiveNode can still be null when callers first
						  // read it.
						  var ports = Settings.PortSettings.PortNames;
						  m_networkTree.ConfigureNetworkTree( ports );
					  } );

			m_soundEvents = new SoundEvents( NetworkTree, Settings );
			// A second ActiveNodeChanged handler rebuilds SoundEvents for every new active node,
			// disposing the old one first so two sets never run at once.
			m_networkTree.ActiveNodeChanged.AddHandler( ( object s, ValueChangedEventArgs<INode> e ) =>
													{
														m_soundEvents.Dispose();
														m_soundEvents = new SoundEvents( NetworkTree, Settings );
													} );

			// Application.Current is null when no WPF application is running, for example under a
			// test host. In that case no emergency-stop binding is created.
			if ( Application.Current is object )
			{
				m_estopAll = new Node.Commands.EStopAll( m_networkTree );
				m_estopAllBinding = new KeyBinding()
				{
					Command = m_estopAll,
					Gesture = Node.Commands.EStopAll.PromptGesture,
				};
				// GlobalKeyBinding.Bindings is shared, and OnShutdown clears every entry in it,
				// not only this one.
				GlobalKeyBinding.Bindings.Add( m_estopAllBinding );
			}

			NetworkTreeVM = new NetworkTreeVM( NetworkTree );
		}


		#region Instance
		public INetworkTree NetworkTree
		{
			get
			{
				lock ( m_lock )
				{
					return m_networkTree;
				}
			}
		}
		public NetworkTreeVM NetworkTreeVM { get; }
		public PersistentAppSettings Settings { get => m_persistence.Persisted; }
		public VersionSettings VersionInfo { get; }


		/// <summary>
		/// The order matters. The command and key binding are released first, then the view model,
		/// then the tree's handlers are removed before the tree is disposed so events raised during
		/// disposal don't reach them. The sound events and the settings manager are disposed last.
		/// </summary>
		public void OnShutdown()
		{
			lock ( m_lock )
			{
				if ( Application.Current is object )
				{
					m_estopAll?.Dispose();
					m_estopAll = null;
					if ( m_estopAllBinding is object )
					{
						// The binding is captured in a local because the field is set to null
						// below, before the queued dispatcher call runs.
						var binding = m_estopAllBinding;
						var dispatcher = Application.Current.Dispatcher;
						dispatcher.InvokeAsync( () => binding.Command = null );
					}
					GlobalKeyBinding.Bindings.Clear();
				}
				m_estopAllBinding = null;
				NetworkTreeVM.Dispose();

				m_networkTree.NetworkChanged.RemoveHandler( NetworkTree_NetworkChanged );
				m_networkTree.ActiveNodeChanged.RemoveHandler( NetworkTree_ActiveNodeChanged );
				m_networkTree.Dispose();
				m_soundEvents.Dispose();
				m_persistence.Dispose();
			}
		}

		/// <summary>
		/// Chooses the active node when a network changes. A null OldNetworkIndex or OldNodeIndex,
		/// or a value of -1, means no saved address. If the active network is offline, no reset is
		/// in progress and no saved address exists, it takes node 0 on the changed network when
		/// that network is online, or clears the selection. Otherwise, with no active node, it
		/// restores the saved address or falls back to network 0, node 0. Example: network 1 comes
		/// online with nothing saved, so ActiveNodeSetOrDefault gets address (1, 0).
		/// </summary>
		private void NetworkTree_NetworkChanged( object? sender, NetworkChangedEventArgs e )
		{
			// With two networks in the tree, net numbers 0 and 1 pass and 2 or higher returns
			// without any change.
			if ( e.Port.GetCliIPort().NetNumber() >= m_networkTree.Networks.Count )
				return;

			if ( m_networkTree.ActiveNetwork?.Online != true && !m_networkTree.NodeResetting
				&& !( m_networkTree.OldNetworkIndex is not null && m_networkTree.OldNetworkIndex != -1 && m_networkTree.OldNodeIndex is not null && m_networkTree.OldNodeIndex != -1 ) )
			{
				// Only try to connect to the drive if we know there is something
				if ( e.NetworkIsOnline )
				{
					m_networkTree.ActiveNodeSetOrDefault( new NodeAddress( (int)e.Port.GetCliIPort().NetNumber(), 0 ), defaultNode: true );
				}
				else
				{
					m_networkTree.ActiveNodeSetNull();
				}
				return;
			}

			if ( m_networkTree.ActiveNode is null && ( !m_networkTree.NodeResetting ) )
			{
				if ( m_networkTree.OldNetworkIndex is not null && m_networkTree.OldNetworkIndex != -1 && m_networkTree.OldNodeIndex is not null && m_networkTree.OldNodeIndex != -1 )
					m_networkTree.ActiveNodeSetToOld( new NodeAddress( m_networkTree.OldNetworkIndex!.Value, m_networkTree.OldNodeIndex!.Value ) );
				else
					m_networkTree.ActiveNodeSetOrDefault( new NodeAddress( 0, 0 ), defaultNode: true );

			}
		}

		/// <summary>
		/// Skips the two node types named below. For other nodes whose NetWatchdog field is 1 and
		/// which have a set flags bit field, it writes the one-byte value 32 (Clear Watchdog) to it. On a
		/// network whose source is DIAG_NET, the write is done at CLEAR_DIAGNOSTIC
		/// access and the previous access level is restored afterwards. Any exception is swallowed.
		/// </summary>
		private void NetworkTree_ActiveNodeChanged( object? sender, EventArgs e )
		{
			try
			{
				var node = m_networkTree.ActiveNode;

				if ( node is not null
					&& ( node.NodeID != cliNodeIds.NODEID_IP_NATIVE )
					&& ( node.NodeID != cliNodeIds.NODEID_EC ) )     // EtherCAT drive does not have NetWatchdog
				{
					if ( node.TryGetField( ParameterKeys.AlertRegister, "NetWatchdog", out var param )
						&& param is not null && param.Value == 1 )
					{
						if ( node.TryGetBitFieldParam( ParameterKeys.SetFlags, out IBitFieldParam prStatus ) )
						{
							var source = m_networkTree.ActiveNetwork;
							if ( source?.NetworkSource == cliNodeNetSource.DIAG_NET )
							{
								// Watchdog is set (1). Set the Clear Watchdog bit in Set Flags.
								var accessLevel = node.NodeAccessLevel.Current;
								node.NodeAccessLevel.RequestSetDiagnosticAccessLevel( cliNodeAccessLevel.FULL );
								try
								{
									prStatus?.ValueSetRequest( new byte[] { 32 } );
								}
								finally
								{
									node.NodeAccessLevel.RequestSetDiagnosticAccessLevel( accessLevel );
								}
							}
							else
							{
								prStatus?.ValueSetRequest( new byte[] { 32 } );
							}
						}

					}
				}
			}
			catch
			{
				// Best effort.
			}
		}

		#endregion
	}

	class DriveMessageDisplay : IDisposable
	{
		/// <summary>
		/// The optional prefix drops the node and function header. shortMsg is the text before the
		/// first colon and fullMsg runs to the end of the line. Example: "Node @ 3 error. Reported
		/// by function: X\n\nError: Timeout: port 2" gives fullMsg "Timeout: port 2" and shortMsg
		/// "Timeout".
		/// </summary>
		internal static readonly Regex CnErrorMessageRegex = new Regex( "(Node @ [0-9]+ error\\. Reported by function: .*\\n\\nError: )?(?<fullMsg>(?<shortMsg>[^:]*):?.*)(\\n)?" );

		private readonly System.Timers.Timer m_timer;
		private readonly WeakEvent<EventArgs> m_decayChanged = new WeakEvent<EventArgs>();
		private EventDecay m_eventDecay;
		private bool m_disposed;

		public DriveMessageDisplay( cnException e )
		{
			Exception = e;
			m_eventDecay = EventDecay.New;
			// Elapsed fires every 2000 ms on a thread-pool thread, so DecayChanged subscribers run
			// off the UI thread. Decay reaches HalfLife at about 2 s and Decayed at about 4 s, and
			// the timer stops at about 6 s.
			m_timer = new System.Timers.Timer()
			{
				Interval = 2000,
				Enabled = true,
				AutoReset = true,
			};
			m_timer.Elapsed += Timer_Elapsed;
			m_timer.Start();
		}

		private void Timer_Elapsed( object? sender, ElapsedEventArgs e )
		{
			switch ( Decay )
			{
				case EventDecay.New:
					Decay = EventDecay.HalfLife;
					break;
				case EventDecay.HalfLife:
					Decay = EventDecay.Decayed;
					break;
				case EventDecay.Decayed:
					m_timer.Stop();
					break;
				default:
					Decay = EventDecay.Decayed;
					break;
			}
		}

		public IWeakEvent<EventArgs> DecayChanged { get => m_decayChanged; }
		public EventDecay Decay
		{
			get => m_eventDecay;
			// DecayChanged is raised only on a real change, so a repeated value never notifies
			// subscribers.
			private set
			{
				if ( value == m_eventDecay )
					return;

				m_eventDecay = value;
				m_decayChanged.Invoke( this, EventArgs.Empty );
			}
		}
		public cnException Exception { get; }

		protected virtual void Dispose( bool disposing )
		{
			if ( !m_disposed )
			{
				if ( disposing )
				{
					m_decayChanged.Dispose();

					m_timer.Elapsed -= Timer_Elapsed;
					m_timer.Dispose();
				}
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose( disposing: true );
			GC.SuppressFinalize( this );
		}
	}

	public class MessageWindowVM : IDisposable
	{
		/// <summary>
		/// These are the file-type filter strings handed to RecentFileManager for its save dialog.
		/// </summary>
		static readonly string[] FileFilter =
		{
			"Text Files (*.txt)|*.txt",
			"All files (*.*)|*.*",
		};

		const string TEXT_FILE_EXTENSION = ".txt";

		private readonly IRecentFileManager m_recentFileManager;
		private bool m_disposed;

		public MessageWindowVM() : this( new RecentFileManager( FileFilter, "Syraren.Applications.ClearView", "RecentMessagesFiles", createIfNew: true ) ) { }

		/// <summary>
		/// The internal constructor accepts any IRecentFileManager, while the public one builds the
		/// default manager.
		/// </summary>
		internal MessageWindowVM( IRecentFileManager recentFileManager )
		{
			m_recentFileManager = recentFileManager;
		}

		#region Instance

		public void PromptSave()
		{
			m_recentFileManager.PromptSave( MessageWindowLogger.MessagesToText() );
		}

		public static IWeakEvent<NewMessageEventArgs> NewMessage { get => MessageWindowLogger.NewMessageEvent; }
		/// <summary>
		/// Each read projects the shared log into a new list, so changes to the returned list don't
		/// affect the log. Only ClearMessages empties the log itself.
		/// </summary>
		public static List<(string Text, DateTime Timestamp, bool IsError)> Messages { get { lock ( MessageWindowLogger.MessageLock ) { return MessageWindowLogger.Messages.Select( ( m ) => ( m.Text, m.Timestamp, m.IsError ) ).ToList(); } } }
		public static void ClearMessages()
		{
			lock ( MessageWindowLogger.MessageLock )
			{
				MessageWindowLogger.Messages.Clear();
			}
		}

		protected virtual void Dispose( bool disposing )
		{
			if ( !m_disposed )
			{
				// Nothing is released here; Dispose only records that it ran.
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose( disposing: true );
			GC.SuppressFinalize( this );
		}
		#endregion
	}


	public class QuietLogException : Exception
	{
		public QuietLogException() : base() { }
		public QuietLogException( string message ) : base( message ) { }
		public QuietLogException( string message, Exception inner ) : base( message, inner ) { }
	}

	public class FirmwareManager : ObservableObject, IRebindToActiveNode, IDisposable

	{
		private string m_message = string.Empty;
		private bool m_fwTooOld;
		private bool m_fwTooNew;
		/// <summary>
		/// Reset to true for each node checked and only cleared when a check finds the version in
		/// range but not the newest.
		/// </summary>
		private bool m_fwUpToDate = true;
		private bool m_hwRevInvalid;

		private readonly INetworkTree m_networkTree;
		private bool m_disposed;

		public FirmwareManager() : this( ClearView.Instance.NetworkTree ) { }

		public FirmwareManager( INetworkTree networkTree )
		{
			m_networkTree = networkTree;
			m_networkTree.ActiveNodeChanged.AddHandler( NetworkTree_ActiveNodeChanged );
			// The constructor checks the current node at once, so the flags reflect a device that
			// is already active when this object is created.
			CheckFirmware( m_networkTree.ActiveNode );
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes { get => NodeAllowLists.AllNodes; }

		public void NetworkTree_ActiveNodeChanged( object? sender, EventArgs e )
		{
			var node = m_networkTree.ActiveNode;
			CheckFirmware( node );
		}

		/// <summary>
		/// A null node clears both range flags and sets the no-node message. Otherwise the flags
		/// are reset, and the check only runs when the FW_VERSIONS parameter exists and implements
		/// IFirmwareVersionParam. Node types not listed hit default and still get a message. A
		/// message is written whenever the check runs, even for an in-range version, so FwValid,
		/// not Message, tells whether there is a problem.
		/// </summary>
		public void CheckFirmware( INode? node )
		{
			if ( node is object )
			{
				FwTooNew = false;
				FwTooOld = false;
				FwUpToDate = true;
				HwRevInvalid = false;
				if ( node.TryGetParamBase( ParameterKeys.FirmwareVersion, out IParameterBase p ) )
				{
					if ( p is IFirmwareVersionParam fwVersionParam )
					{
						var name = "ClearPath System";
						switch ( node.NodeID )
						{
							case cliNodeIds.NODEID_IP_NATIVE:
								CheckFwAge( fwVersionParam, ClearView.Instance.VersionInfo.IpNativeMinFwVersion, ClearView.Instance.VersionInfo.IpNativeMaxFwVersion );
								break;
							case cliNodeIds.NODEID_EC:
								CheckFwAge( fwVersionParam, ClearView.Instance.VersionInfo.EcMinFwVersion, ClearView.Instance.VersionInfo.EcMaxFwVersion );
								break;
							case cliNodeIds.NODEID_CP:
								CheckFwAge( fwVersionParam, ClearView.Instance.VersionInfo.MicroLoopMinFwVersion, ClearView.Instance.VersionInfo.MicroLoopMaxFwVersion );
								name = "MicroLoop";
								break;
							case cliNodeIds.NODEID_IP:
								CheckFwAge( fwVersionParam, ClearView.Instance.VersionInfo.IpMinFwVersion, ClearView.Instance.VersionInfo.IpMaxFwVersion );
								CheckHwRev( node );
								break;
							case cliNodeIds.NODEID_CS:
								CheckFwAge( fwVersionParam, ClearView.Instance.VersionInfo.ScMinFwVersion, ClearView.Instance.VersionInfo.ScMaxFwVersion );
								break;
							case cliNodeIds.NODEID_IP_HUB:
								CheckFwAge( fwVersionParam, ClearView.Instance.VersionInfo.IoHubMinFwVersion, ClearView.Instance.VersionInfo.IoHubMaxFwVersion );
								name = "I/O Hub";
								break;
							default:
								break;
						}
						if ( FwTooNew && FwTooOld )
							Message = $"{name} Found: Invalid firmware detected.";
						else if ( FwTooNew )
							Message = $"{name} Found: Firmware is too new, please update ClearView to communicate with this unit.";
						else
							Message = $"{name} Found: Firmware is too old and no longer supported, please use an old version of ClearView to communicate with this unit.";

					}
				}
			}
			else
			{
				FwTooNew = false;
				FwTooOld = false;
				Message = "No node connected...";
			}
			// FwValid is raised on every call, including the null-node path, so bound views
			// refresh even if no flag changed.
			OnPropertyChanged( nameof( FwValid ) );
		}

		/// <summary>
		/// Too old compares major, minor and build in order. Too new compares only major and minor,
		/// so any build within max's major.minor counts as in range. Example with min 1.2.5 and max
		/// 1.4.0: 1.2.4 is too old, 1.3.0 is in range but not up to date, 1.4.9 is up to date, and
		/// 1.5.0 is too new.
		/// </summary>
		private void CheckFwAge( IFirmwareVersionParam fwVersionParam, FwVersion min, FwVersion max )
		{
			FwTooOld = ( fwVersionParam.Major < min.Major ) ||
					   ( fwVersionParam.Major == min.Major && fwVersionParam.Minor < min.Minor ) ||
					   ( fwVersionParam.Major == min.Major && fwVersionParam.Minor == min.Minor && fwVersionParam.Build < min.Build );

			FwTooNew = ( fwVersionParam.Major > max.Major ) ||
					   ( fwVersionParam.Major == max.Major && fwVersionParam.Minor > max.Minor );

			if ( !FwTooNew && !FwTooOld )
			{
				FwUpToDate = ( fwVersionParam.Major == max.Major && fwVersionParam.Minor == max.Minor );
			}
		}

		/// <summary>
		/// Only the IP sync node type runs this check; for other types HwRevInvalid stays as
		/// CheckFirmware reset it.
		/// </summary>
		private void CheckHwRev( INode? node )
		{
			if ( node is not null )
			{
				// Check HW revision and fault if needed
				HwRevInvalid = !HelperFunctions.HasIpSyncHardware( node );
			}
		}

		/// <summary>
		/// Returns false only when the active node has a PWBA field equal to 1, and true when there
		/// is no active node. As a static property it raises no change notification.
		/// </summary>
		public static bool HwTwoInch
		{
			get
			{
				var node = ClearView.Instance.NetworkTree.ActiveNode;
				if ( node is not null )
				{
					if ( node.TryGetField( ParameterKeys.TestPointIo, "PWBA", out var pwba )
						&& pwba!.Value == 1 )
					{
						return false;
					}
				}
				return true;
			}
		}

		public string Message
		{
			get => m_message;
			// MemberNotNull tells nullable analysis that m_message is non-null after any
			// assignment through this setter.
			[MemberNotNull( nameof( m_message ) )]
			private set => SetProperty( ref m_message, value );
		}
		public bool FwTooNew
		{
			get => m_fwTooNew;
			private set
			{
				// FwValid depends on this flag, so a change here must also notify bindings of
				// FwValid.
				if ( SetProperty( ref m_fwTooNew, value ) )
					OnPropertyChanged( nameof( FwValid ) );
			}
		}
		public bool FwTooOld
		{
			get => m_fwTooOld;
			private set
			{
				if ( SetProperty( ref m_fwTooOld, value ) )
					OnPropertyChanged( nameof( FwValid ) );
			}
		}
		public bool FwUpToDate
		{
			get => m_fwUpToDate;
			private set
			{
				if ( SetProperty( ref m_fwUpToDate, value ) )
					OnPropertyChanged( nameof( FwValid ) );
			}
		}
		public bool HwRevInvalid { get => m_hwRevInvalid; private set => SetProperty( ref m_hwRevInvalid, value ); }
		/// <summary>
		/// Only the two range flags decide this value; FwUpToDate and HwRevInvalid are not part of
		/// it.
		/// </summary>
		public bool FwValid { get => !m_fwTooNew && !m_fwTooOld; }

		protected virtual void Dispose( bool disposing )
		{
			if ( !m_disposed )
			{
				if ( disposing )
				{
					// The handler is removed from the tree passed to the constructor, the same
					// tree it was added to.
					m_networkTree.ActiveNodeChanged.RemoveHandler( NetworkTree_ActiveNodeChanged );
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose( disposing: true );
			GC.SuppressFinalize( this );
		}

	}
}
