/*
 * Shows a default-tuning warning while the node's config source field reads zero, except on the IP
 * hub node. The constructor creates that field, subscribes to its changes and then runs the
 * handler once, so WarningVisible is correct before any change arrives.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel;

public class DefaultTuningWarningVM : ObservableObject, IRebindToActiveNode, IDisposable
{
    private IFieldVM? m_tuneConfigSource;
    private bool      m_warningVisible;
    private readonly  bool  m_isIpHub;
    private           bool  m_disposed;

    public DefaultTuningWarningVM()
        : this( ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance )
    { }

    /// <summary>
    /// Unlike the other view models here, a null node is accepted. It leaves no field, and the
    /// warning stays hidden.
    /// </summary>
    public DefaultTuningWarningVM( INode? node, IFieldVMFactory fieldVMFactory )
    {
        if( node != null )
        {
            m_isIpHub           = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB;
            m_tuneConfigSource  = fieldVMFactory.Create( node, sFndCLIWrapper.ParameterKeys.ConfigTune, "ConfigFileSource" );
            m_tuneConfigSource.ValueChanged.AddHandler( ConfigSource_ValueChanged );
        }

        // This runs the evaluation once at construction, because the handler otherwise fires only
        // on later value changes.
        ConfigSource_ValueChanged( this, EventArgs.Empty );
    }

    public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

    public IFieldVM? TuneConfigSource
    {
        get => m_tuneConfigSource;
        set => SetProperty( ref m_tuneConfigSource, value );
    }

    public bool WarningVisible
    {
        get => m_warningVisible;
        set => SetProperty( ref m_warningVisible, value );
    }

    private void ConfigSource_ValueChanged( object? sender, EventArgs e )
    {
        // With no field, the lifted comparison of a null value to 0 is false, so the warning is
        // hidden. For example, ValueUInt 0 on a motor node shows the warning.
        WarningVisible = TuneConfigSource?.ValueUInt == 0 && !m_isIpHub;
    }

    protected virtual void Dispose( bool disposing )
    {
        if( !m_disposed )
        {
            if( disposing )
            {
                m_tuneConfigSource?.ValueChanged.RemoveHandler( ConfigSource_ValueChanged );
                m_tuneConfigSource?.Dispose();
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
