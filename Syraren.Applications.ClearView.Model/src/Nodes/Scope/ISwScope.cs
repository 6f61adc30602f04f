/*
 * Describes a node's software oscilloscope. Callers choose a ScopeVariable and full scale per
 * channel, start and stop data acquisition, read the points as they arrive through
 * DataPointReceived or through the internal acquisition task, and compare points against the
 * trigger level. Units per variable and per-channel variable settings are exposed as dictionaries.
 */
using DataAcquisition;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
    public interface ISwScope : IDisposable
    {
        /// <summary>
        /// A plain .NET event, unlike the weak events used elsewhere, so subscribers must
        /// unsubscribe to be released. DataPointEventHasHandlers lets the implementation see
        /// whether anyone is listening.
        /// </summary>
        event EventHandler DataPointReceived;
        bool DataPointEventHasHandlers { get; }
        /// <summary>
        /// true if Data Acquisition is running; otherwise false
        /// </summary>
        bool DataAcqRunning { get; }
        ParamApplication<double>[] MonitorAmplPerDiv { get; }
        IDictionary<ScopeVariable, cliUnitTypes> ScopeVariableUnits { get; }
        ParamApplication<double> TriggerLevel { get; }
        /// <summary>
        /// Starts Data Acquisition. No-op if Data Acquisition is already running.
        /// </summary>
        void StartDataAcquisition();

        /// <summary>
        /// Stops Data Acquisition. No-op if Data Acquisition is not running.
        /// </summary>
        void StopDataAcquisition();
        AcqMode AcquisitionMode { get; set; }
        IWeakEvent<EventArgs> AcquisitionModeChanged { get; }
        double SampleTimeMs { get; }
        uint DataAcqPointsAvailable();
        bool IsBelowTriggerLevel(IDataAcqPoint point);
        bool IsAboveTriggerLevel(IDataAcqPoint point);

        /// <summary>
        /// The whole dictionary can be replaced through the setter, keyed by a ushort channel
        /// index.
        /// </summary>
        IDictionary<ushort, IList<ScopeVariableSettings>> ChannelVarSpecificSettings { get; set; }

        bool TechSupportMode { get; set; }

        void ClearDataPoints();
        void CancelDataAcqTask();
        /// <summary>
        /// An internal interface member, so only code in this assembly can call it through the
        /// interface. It reports readiness for a trigger through the IProgress callback and returns
        /// the captured points; waitForMotion is true unless passed.
        /// </summary>
        internal Task<List<IDataAcqPoint>> StartDataAcqTask(double captureTimeMs, IProgress<bool> readyToTrigger, bool waitForMotion = true);

        /// <summary>
        /// filterTC is optional and 0 unless passed.
        /// </summary>
        void ChangeMonState(ushort index, ScopeVariable newVar, double fullScale, double filterTC = 0);
        void ReloadMonState();
        IMonitorState GetMonitorState(ushort index);
    }
}
