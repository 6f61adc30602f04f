/*
 * Drives a node's ROSetup routine through configure and abort commands and exposes its running
 * state and whether the user's access level permits use. The constructor binds the RoParam display
 * parameter and gives the setup the ScopeSettings stored for this motor in the persistent app
 * settings, which are looked up by key and then by serial number. Access-level and running-state
 * events become Enabled and IsRunning notifications. After Dispose, both command properties return
 * null and the handlers are gone.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel;

public class ROSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
{
    private readonly ROSetup m_roSetup;
    private readonly INodeAccessLevel m_accessLevel;
    private          bool?            m_dialogResult;
    private          bool             m_disposed;

    public ROSetupVM() : this( ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings, ParamVMFactory.Instance ) { }

    internal ROSetupVM( INode? node, PersistentAppSettings settings, IParamVMFactory paramFactory )
    {
        if( node == null )
            throw new ArgumentNullException( nameof( node ) );
        // Only nodes whose RORefinementSetup is an ROSetup are supported, and any other node
        // throws NotSupportedException.
        if( node.RORefinementSetup is not ROSetup setup )
            throw new NotSupportedException( "Window not supported if there is no ROSetup" );

        m_roSetup     = setup;
        m_accessLevel = node.NodeAccessLevel;

        ( _, RoParam ) = paramFactory.TryCreate( node, ParameterKeys.Ro, ParamNameFormat.DisplayLong );
        // Settings are nested by key and then by serial number. Missing levels are created first
        // so the lookup below cannot fail. For example, a known key with a new serial number gets
        // only a new inner entry.
        if( node.GetKeyAndSerialNumber( out var key, out var serialNumber ) )
        {
            int sn = serialNumber.Value;
            if( !settings.MotorSpecificSettings.ContainsKey( key ) )
            {
                settings.MotorSpecificSettings[ key ] = new Dictionary<int, Model.Nodes.MotorSpecificSettings>()
                {
                    { sn, new Model.Nodes.MotorSpecificSettings() },
                };
            }
            else if( !settings.MotorSpecificSettings[ key ].ContainsKey( sn ) )
            {
                settings.MotorSpecificSettings[ key ][ sn ] = new Model.Nodes.MotorSpecificSettings();
            }

            m_roSetup.Settings = settings.MotorSpecificSettings[ key ][ sn ].ScopeSettings;
        }
        else
        {
            // Without a key and serial number, a fresh ScopeSettings is used that is not stored in
            // the app settings, so it is not kept per motor.
            m_roSetup.Settings = new ScopeSettings();
        }

        // Whatever StartSetup returns is discarded. App.ShowMessageBox is passed to it as a
        // callback.
        m_configureClick = new RelayCommandWrapper( () =>
        {
            m_roSetup.StartSetup( App.ShowMessageBox );
        } );
        m_abortClick     = new RelayCommandWrapper( () => m_roSetup.AbortSetup() );

        // Both subscriptions are removed in Dispose.
        m_accessLevel.AccessLevelChanged.AddHandler( Node_AccessLevelChanged );
        m_roSetup.RunningStateChanged.AddHandler( Setup_RunningStateChanged );
    }

    public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

    private void Node_AccessLevelChanged( object? sender, EventArgs args ) => OnPropertyChanged( nameof( Enabled ) );

    private void Setup_RunningStateChanged( object? sender, EventArgs args ) => OnPropertyChanged( nameof( IsRunning ) );

    public bool ScopeWasOpen { get; set; }

    /// <summary>
    /// Comparing with &gt;= means any level at or above TUNE enables the controls.
    /// </summary>
    public bool Enabled => m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.TUNE;

    public bool IsRunning => m_roSetup.Running;

    private readonly IRelayCommand m_configureClick;

    /// <summary>
    /// Returning null after disposal detaches the command from any binding that re-reads the
    /// property.
    /// </summary>
    public IRelayCommand? ConfigureClick => m_disposed
            ? null
            : m_configureClick;
    
    private readonly IRelayCommand m_abortClick;

    public IRelayCommand? AbortClick => m_disposed
            ? null
            : m_abortClick;

    public bool? DialogResult
    {
        get => m_dialogResult;
        set => SetProperty( ref m_dialogResult, value );
    }

    public IParameterVM RoParam { get; }

    protected virtual void Dispose( bool disposing )
    {
        // The guard makes a second Dispose a no-op. Handlers are removed only on the disposing
        // path.
        if( !m_disposed )
        {
            if( disposing )
            {
                m_accessLevel.AccessLevelChanged.RemoveHandler( Node_AccessLevelChanged );
                m_roSetup.RunningStateChanged.RemoveHandler( Setup_RunningStateChanged );
            }
            m_disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }
}
