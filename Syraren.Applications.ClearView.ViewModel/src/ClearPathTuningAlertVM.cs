/*
 * Gathers the choices shown before a motor is tuned: which of auto-tuning and the drive's current
 * tuning may be picked, which one starts selected, and a warning built from the hardware and
 * software enable-request fields. The constructor settles the available options once, from the
 * node's config source field, its firmware major version and its node ID. After that only
 * TuningOption changes. Changes to either enable field or to TuningOption raise WarningMessage
 * notifications so the view re-reads the text. DisableDrive clears the software enable request
 * under the same conditions that produce the software warning, and Dispose unhooks the handlers
 * and disposes all four fields.
 */
namespace Syraren.Applications.ClearView.ViewModel;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

public class ClearPathTuningAlertVM : ObservableObject, IRebindToActiveNode, IDisposable
{
    private readonly IFieldVM                m_hardwareEnableRequestField;
    private readonly IFieldVM                m_softwareEnableRequestField;
    private readonly IFieldVM                m_disabledField;
    private          TuningOptions           m_tuningOption;
    private          bool                    m_disposed;

    public ClearPathTuningAlertVM()
        : this( ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance )
    { }

    /// <summary>
    /// A null node throws, so the parameterless constructor throws when there is no active node.
    /// </summary>
    internal ClearPathTuningAlertVM( INode? node, IFieldVMFactory fieldFactory )
    {
        if( node == null )
            throw new ArgumentNullException( nameof( node ) );

        DontAskAboutTuningOnLoadField = fieldFactory.Create( node, sFndCLIWrapper.ParameterKeys.ConfigTune, "DontAskAboutLoad" );
        // When the field is missing, configSource stays null and the first branch makes auto-tune
        // the default while still allowing current tuning.
        node.TryGetField( sFndCLIWrapper.ParameterKeys.ConfigTune, "ConfigFileSource", out var configSource );
        if( configSource == null )
        {
            TuningOption        = TuningOptions.AutoTune;
            CurrentTuningEnabled = true;
        }
        else
        {
            // Current tuning is preselected when the config source is nonzero or the firmware
            // major is below 2. For example, source 0 with major 1 still selects RunCurrentTuning,
            // while source 0 with major 2 or no firmware parameter falls to the else branch.
            if( configSource.Value != 0 || (node.TryGetParamBase( sFndCLIWrapper.ParameterKeys.FirmwareVersion, out IParameterBase paramBase )
                                            && paramBase is IFirmwareVersionParam fwVer && fwVer.Major < 2) )
            {
                TuningOption        = TuningOptions.RunCurrentTuning;
                CurrentTuningEnabled = true;
            }
            else
            {
                // Do not allow the user to tune with the current drive tuning.
                TuningOption        = TuningOptions.AutoTune;
                CurrentTuningEnabled = false;
            }
        }

        // This field is built directly rather than through the factory, unlike the other fields.
        m_hardwareEnableRequestField = new ParamEmptyVM( "hwEnableReq" );
        // The IP-native drive reads its enable request through its control word, and every other
        // node uses the output register.
        if( node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE )
        {
            m_softwareEnableRequestField = fieldFactory.Create( node, sFndCLIWrapper.ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request" )!;
        }
        else
        {
            m_softwareEnableRequestField = fieldFactory.Create( node, sFndCLIWrapper.ParameterKeys.OutputRegister, "EnableReq" )!;
        }
        // Both handlers stay attached until Dispose removes them.
        m_hardwareEnableRequestField.ValueChanged.AddHandler( HardwareEnable_ValueChanged );
        m_softwareEnableRequestField.ValueChanged.AddHandler( SoftwareEnable_ValueChanged );

        // The MC motor (NODEID_CP) cannot auto-tune, and only a preselected AutoTune is replaced
        // by Cancel. A preselected RunCurrentTuning is left as it is.
        if( node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_CP )
        {
            if( TuningOption == TuningOptions.AutoTune )
                TuningOption = TuningOptions.Cancel;
            AutoTuningEnabled = false;
        }
        else
        {
            AutoTuningEnabled = true;
        }

        m_disabledField = fieldFactory.Create( node, sFndCLIWrapper.ParameterKeys.Status1Rt, "Disabled" )!;
    }

    public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

    private void HardwareEnable_ValueChanged( object? sender, EventArgs e )
    {
        OnPropertyChanged( nameof( HardwareDisabled ) );
        OnPropertyChanged( nameof( WarningMessage ) );
    }

    private void SoftwareEnable_ValueChanged( object? sender, EventArgs e ) => OnPropertyChanged( nameof( WarningMessage ) );

    public TuningOptions TuningOption
    {
        get => m_tuningOption;
        [MemberNotNull( nameof( m_tuningOption ) )]
        set
        {
            // SetProperty returns true only when the value actually differs, so setting the same
            // option raises no WarningMessage notification.
            if( SetProperty( ref m_tuningOption, value ) )
                OnPropertyChanged( nameof( WarningMessage ) );
        }
    }

    public bool AutoTuningEnabled    { get; }
    public bool CurrentTuningEnabled { get; }

    public string? WarningMessage
    {
        get
        {
            // Checks run in order, so an asserted hardware enable hides the software message.
            // Running the current tuning never warns, because DisableDrive does nothing in that
            // case.
            if( TuningOption == TuningOptions.RunCurrentTuning )
                return null;

            if( m_hardwareEnableRequestField.ValueBool )
                return "De-assert the HW Enable input to proceed.";

            if( m_softwareEnableRequestField.ValueBool )
                return "Clicking Next will clear the SW Enable";

            return null;
        }
    }

    public IFieldVM DontAskAboutTuningOnLoadField { get; }

    public bool HardwareDisabled => !m_hardwareEnableRequestField.ValueBool;

    public void DisableDrive()
    {
        // The loop polls m_disabledField on the calling thread. It returns without any result, so
        // callers cannot tell whether it ended because the drive reported disabled or because the
        // time limit ran out.
        if( m_softwareEnableRequestField.ValueBool && TuningOption != TuningOptions.RunCurrentTuning )
        {
            m_softwareEnableRequestField.ValueBool = false;
            var sw = new Stopwatch();
            sw.Start();
            // Wait for the drive to disable for 1200ms or until the drive is disabled
            while( !m_disabledField.ValueBool && sw.ElapsedMilliseconds < 1200 ) { }
            sw.Stop();
        }
    }

    protected virtual void Dispose( bool disposing )
    {
        // The m_disposed flag makes repeated Dispose calls no-ops. Fields are released only when
        // disposing is true.
        if( !m_disposed )
        {
            if( disposing )
            {
                m_hardwareEnableRequestField.ValueChanged.RemoveHandler( HardwareEnable_ValueChanged );
                m_softwareEnableRequestField.ValueChanged.RemoveHandler( SoftwareEnable_ValueChanged );
                m_hardwareEnableRequestField.Dispose();
                m_softwareEnableRequestField.Dispose();
                m_disabledField.Dispose();
                DontAskAboutTuningOnLoadField.Dispose();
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
