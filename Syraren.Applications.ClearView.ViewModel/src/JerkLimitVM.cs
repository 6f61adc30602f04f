/*
 * Exposes a node's stop-ramp (RAS) and GStop settings for editing. It also exposes flags that tell
 * the view whether speed is capped by the RAS velocity limit and which EtherCAT operating mode the
 * drive is running in. Lists and selections are read from the node's RAS manager on every get, and
 * the factories' parameter and field view models carry the editable values. Because nothing is
 * cached, each subscribed ValueChanged or AccessLevelChanged event is turned into PropertyChanged
 * for the properties that depend on it. Dispose unsubscribes every handler and disposes only the
 * view models this class created.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Syraren.Utilities.WeakEvents;
using CommunityToolkit.Mvvm;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class JerkLimitVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Binds to the node that is active at construction time, using the shared factories.
        /// </summary>
        public JerkLimitVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

        public JerkLimitVM(INode node, IParamVMFactory paramFactory, IFieldVMFactory fieldFactory)
        {
            if (node == null) { throw new ArgumentNullException(nameof(node)); }

            // Kept so HasTuneAccess can read the current level and Dispose can unsubscribe.
            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            // Every use of the manager is null-conditional, so without one the members yield empty
            // lists, empty strings or false, or do nothing.
            m_rasManager = node.RASManager;

            (_, m_cmdTuneReg) = paramFactory.TryCreate(node, ParameterKeys.CmdTuneRegister, ParamNameFormat.DisplayLong);
            // A tune register change re-announces all manager-derived lists and selections,
            // because their getters read the manager fresh each time.
            m_cmdTuneReg.ValueChanged.AddHandler(CmdTuneRegister_ValueChanged);

            (_, AttackSelected) = paramFactory.TryCreate(node, ParameterKeys.CmdTuneAttack, ParamNameFormat.DisplayLong);
            (_, GStopSelected) = paramFactory.TryCreate(node, ParameterKeys.CmdTuneGstop, ParamNameFormat.DisplayLong, "{0:0.0}");

            // A second, field-level view of the same CmdTuneReg parameter, named RASType. It backs
            // the RASType property and the GStop mode checks.
            m_rasType = fieldFactory.Create(node, ParameterKeys.CmdTuneRegister, "RASType");
            m_rasType.ValueChanged.AddHandler(RasType_ValueChanged);

            (_, RasMaxVelocity) = paramFactory.TryCreate(node, ParameterKeys.RasMaxVelocity, ParamNameFormat.DisplayLong);
            // The raw velocity parameters are kept alongside the RasMaxVelocity view model so
            // ShowSpeedLimitedByRas can compare them numerically.
            node.TryGetParam(ParameterKeys.RasMaxVelocity, out m_rasMaxVel);
            node.TryGetParam(ParameterKeys.VelocityLimit, out m_speedLim);

            m_rasMaxVel?.ValueChanged.AddHandler(ShowSpeedLimitedByRas_ValueChanged);
            m_speedLim?.ValueChanged.AddHandler(ShowSpeedLimitedByRas_ValueChanged);

            // Only EtherCAT nodes get operating-mode parameters. On other nodes both stay null, so
            // the three mode properties return false.
            if (node is IEcNode ecNode)
            {
                IsEtherCat = true;
                ecNode.TryGetParam(ParameterKeys.peCurrentOpMode, out m_activeOpMode);
                // The configured mode is read by object index 0x6060, subindex 0, as a double
                // parameter. It is cast back to a mode through uint when evaluated.
                ecNode.TryGetParam(0x6060u, 0, out m_configuredOpMode);

                m_activeOpMode?.ValueChanged.AddHandler(ActiveOpMode_ValueChanged);
                m_configuredOpMode?.ValueChanged.AddHandler(ConfiguredOpMode_ValueChanged);
            }

            // Set from the node model alone, independently of the EtherCAT check above.
            IsIp = node.NodeID == cliNodeIds.NODEID_IP;
        }

        #region Core Implementation

        public IReadOnlyCollection<cliNodeIds> AllowedNodes { get; } = NodeAllowLists.AllMotors;

        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasTuneAccess));
        }
        /// <summary>
        /// Computed on each read, with Node_AccessLevelChanged raising its change notice. True only
        /// at Factory level or above.
        /// </summary>
        public bool HasTuneAccess => m_accessLevel.Current >= cliNodeAccessLevel.FACTORY;

        private void CmdTuneRegister_ValueChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(RASTimeOptions));
            OnPropertyChanged(nameof(RASTimeSelected));
            OnPropertyChanged(nameof(GStopModeOptions));
            OnPropertyChanged(nameof(GStopModeSelected));
            OnPropertyChanged(nameof(GStopValues));
            OnPropertyChanged(nameof(AttackValues));
        }

        private void RasType_ValueChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(RASType));

            //Update the jerk limit runtime visibility values
            OnPropertyChanged(nameof(ConfiguredForGStopInCspOrCsvMode));
            OnPropertyChanged(nameof(ConfiguredForGStopInCspOrCsvWithInternalMotionGenActive));
        }

        /// <summary>
        /// Returns a new empty list when there is no manager, so bindings never receive null.
        /// </summary>
        public IReadOnlyCollection<string> RASTimeOptions => m_rasManager?.RASTimeValues ?? new List<string>();

        public string RASTimeSelected
        {
            get { return m_rasManager?.SelectedRASTime ?? string.Empty; }
            // Writes reach the manager only when the value differs, so a binding that pushes back
            // the value it just read causes no write. With no manager the set is ignored.
            set { if (m_rasManager != null && value != m_rasManager.SelectedRASTime) { m_rasManager.SelectedRASTime = value; } }
        }

        public bool GStopAvailable => m_rasManager?.GStopAvailable ?? false;

        public bool IsEtherCat { get; }
        public bool IsIp { get; }

        public IReadOnlyCollection<string> GStopModeOptions => m_rasManager?.GStopModeValues ?? new List<string>();

        public string GStopModeSelected
        {
            get { return m_rasManager?.SelectedGStopMode ?? string.Empty; }
            // Follows the same change-only write rule as RASTimeSelected.
            set { if (m_rasManager != null && value != m_rasManager.SelectedGStopMode) { m_rasManager.SelectedGStopMode = value; } }
        }

        /// <summary>
        /// Rebuilt on every read with invariant formatting, so the decimal separator does not
        /// follow the user's culture; for example 0.5 always shows as 0.5.
        /// </summary>
        public IReadOnlyCollection<string> AttackValues => m_rasManager?.AttackValues.Select(x => x.ToString(CultureInfo.InvariantCulture)).ToList() ?? new List<string>();

        public IParameterVM AttackSelected { get; }

        /// <summary>
        /// Uses the N2 format, so every value shows two decimals; for example 3 becomes 3.00 and
        /// 1234.5 becomes 1,234.50 in the invariant culture.
        /// </summary>
        public IReadOnlyCollection<string> GStopValues => m_rasManager?.GStopValues.Select(x => x.ToString("N2", CultureInfo.InvariantCulture)).ToList() ?? new List<string>();

        public IParameterVM GStopSelected { get; }

        public RasGStopType RASType
        {
            // The raw field value is cast straight to the enum. The setter writes only when the
            // numeric value changes.
            get => (RasGStopType)m_rasType.ValueUInt;
            set { if ((uint)value != m_rasType.ValueUInt) { m_rasType.ValueUInt = (uint)value; } }
        }

        /// <summary>
        /// The increment and decrement methods act only through the manager and do nothing when
        /// there is none.
        /// </summary>
        public void IncrementAttack() { m_rasManager?.IncrementAttack(); }

        public void DecrementAttack() { m_rasManager?.DecrementAttack(); }

        public void IncrementGStop() { m_rasManager?.IncrementGStop(); }

        public void DecrementGStop() { m_rasManager?.DecrementGStop(); }

        public IParameterVM RasMaxVelocity { get; }

        private void ShowSpeedLimitedByRas_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ShowSpeedLimitedByRas));
        }

        public bool ShowSpeedLimitedByRas
        {
            // True only when both parameters exist and the RAS limit is strictly below the speed
            // limit; for example 2000 against 3000 gives true, and equal values give false.
            get => m_rasMaxVel != null && m_speedLim != null && m_rasMaxVel.Value < m_speedLim.Value;
        }

        private void ActiveOpMode_ValueChanged(object sender, EventArgs args)
        {
            //Update the jerk limit runtime visibility values
            OnPropertyChanged(nameof(ConfiguredForCstOrTqMode));
            OnPropertyChanged(nameof(ConfiguredForGStopInCspOrCsvMode));
            OnPropertyChanged(nameof(ConfiguredForGStopInCspOrCsvWithInternalMotionGenActive));
        }

        private void ConfiguredOpMode_ValueChanged(object sender, EventArgs args)
        {
            // ConfiguredForGStopInCspOrCsvMode is not re-announced here because it reads only the
            // active mode.
            OnPropertyChanged(nameof(ConfiguredForCstOrTqMode));
            OnPropertyChanged(nameof(ConfiguredForGStopInCspOrCsvWithInternalMotionGenActive));
        }

        public bool ConfiguredForCstOrTqMode
        {
            get 
            {
                // The cast chain turns a missing parameter into null, and null matches no mode, so
                // the result is false.
                EcOperatingMode? runtimeOperatingMode = (EcOperatingMode?)(uint?)m_activeOpMode?.Value;

                //When active mode is IMG the base mode is found in the config param
                if (runtimeOperatingMode == EcOperatingMode.InternalMotionGen)
                {
                    runtimeOperatingMode = (EcOperatingMode?)(uint?)m_configuredOpMode?.Value;
                }

                // Example: active InternalMotionGen with configured Tq evaluates as Tq and returns
                // true. Active Csp returns false without consulting the configured mode.
                return runtimeOperatingMode == EcOperatingMode.Cst || runtimeOperatingMode == EcOperatingMode.Tq; 
            }
        }

        public bool ConfiguredForGStopInCspOrCsvMode
        {
            get
            {
                EcOperatingMode? runtimeOperatingMode = (EcOperatingMode?)(uint?)m_activeOpMode?.Value;

                // Only the GStop RAS type counts. With it, active Csv or Csp returns true, while
                // active InternalMotionGen returns false here even when its base mode is Csv,
                // which the next property covers.
                if (m_rasType.ValueUInt == (uint)RasGStopType.GStop)
                {                    
                    return runtimeOperatingMode == EcOperatingMode.Csv || runtimeOperatingMode == EcOperatingMode.Csp;
                }

                return false;
            }
        }

        public bool ConfiguredForGStopInCspOrCsvWithInternalMotionGenActive
        {
            get
            {
                // Complements the previous property: true only when the RAS type is GStop, the
                // active mode is InternalMotionGen and the configured base mode is Csv or Csp.
                if (m_rasType.ValueUInt == (uint)RasGStopType.GStop)
                {
                    //When active mode is IMG the base mode is found in the config param
                    if (m_activeOpMode is not null && m_activeOpMode.Value == (uint)EcOperatingMode.InternalMotionGen)
                    { 
                        EcOperatingMode? configuredOperatingMode = (EcOperatingMode?)(uint?)m_configuredOpMode?.Value;

                        return configuredOperatingMode == EcOperatingMode.Csv || configuredOperatingMode == EcOperatingMode.Csp;
                    }
                }

                return false;
            }
        }

        private readonly IRASManager m_rasManager;
        private readonly IParameterVM m_cmdTuneReg;
        private readonly IFieldVM m_rasType;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly IParameter<double> m_rasMaxVel;
        private readonly IParameter<double> m_speedLim;
        private readonly IParameter<uint> m_activeOpMode;
        /// <summary>
        /// Typed as a double parameter, unlike the uint active mode, which is why comparisons cast
        /// it through uint? first.
        /// </summary>
        private readonly IParameter<double> m_configuredOpMode;

        #endregion IMPLEMENTATION

        #region Dispose Support

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Remove handlers
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_cmdTuneReg.ValueChanged.RemoveHandler(CmdTuneRegister_ValueChanged);
                    m_rasType.ValueChanged.RemoveHandler(RasType_ValueChanged);
                    m_rasMaxVel?.ValueChanged.RemoveHandler(ShowSpeedLimitedByRas_ValueChanged);
                    m_speedLim?.ValueChanged.RemoveHandler(ShowSpeedLimitedByRas_ValueChanged);
                    m_activeOpMode?.ValueChanged.RemoveHandler(ActiveOpMode_ValueChanged);
                    m_configuredOpMode?.ValueChanged.RemoveHandler(ConfiguredOpMode_ValueChanged);

                    // Cleanup
                    m_cmdTuneReg.Dispose();
                    m_rasType.Dispose();
                    AttackSelected.Dispose();
                    GStopSelected.Dispose();
                    RasMaxVelocity.Dispose();
                }

                m_disposed = true;
            }
        }
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_disposed;

        #endregion
    }
}
