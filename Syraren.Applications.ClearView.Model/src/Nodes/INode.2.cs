/*
 * Describes one drive on a network. It merges the keyed and EtherCAT parameter lookups of
 * IParamCollection and IEcParamCollection with identity (address, node type, hardware platform,
 * network source) and with the node's access-level, command, tuning, RAS, brake, scope and
 * auto-tune services. It also provides configuration save and load to a file, exception history,
 * and firmware, key and serial number queries.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Brakes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Utilities.WeakEvents;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Inheriting two collection interfaces means TryGetParam is overloaded: one form takes a
    /// ParameterKeys key and the other takes an EtherCAT index and subindex.
    /// </summary>
    public interface INode : IDisposable, IParamCollection, IEcParamCollection
    {
        NodeAddress Address { get; }
        cliIInfo._nodeTypes NodeType { get; }
        cliMNOptionReg._hwPlatforms HardwarePlatform { get; }
        bool IsEtherCat { get; }

        INodeAccessLevel NodeAccessLevel { get; }

        cliNodeNetSource NetworkSource { get; }

        ICommandShepherd CommandShepherd { get; }

        ITuningAdjuster TuningAdjuster { get; }

        IRASManager RASManager { get; }

        IBrakeControl BrakeControl { get; }

        ISwScope Scope { get; }

        /// <summary>
        /// Together with Disposing, this lets a holder of a shared node either check for disposal
        /// or be told when it starts, and stop using the node's services.
        /// </summary>
        bool IsDisposed { get; }

        IWeakEvent<EventArgs> Disposing { get; }

        void RefreshAccessLevel();

        IList<ErrorObject> GetExceptionHistory();

        void ConfigurationSave(string filePath);

        /// <summary>
        /// reset is optional and false unless passed.
        /// </summary>
        void ConfigurationLoad(string filePath, bool reset = false);

        /// <summary>
        /// Nullable: callers must handle a null result for an index.
        /// </summary>
        cliIEtherCatParameter? GetEtherCatParam(ushort index);

        double? GetDriveParameterValue(ushort index);

        ITuningSetup AccuracyEnhancementSetup { get; }

        ITuningSetup RORefinementSetup { get; }

        IAutoTuner AutoTuner { get; }

        /// <summary>
        /// The NotNullWhen(true) attributes tell nullable analysis that key and serialNum are
        /// non-null after a true return. After a false return neither output may be used without a
        /// check.
        /// </summary>
        bool GetKeyAndSerialNumber([NotNullWhen(true)] out string key, [NotNullWhen(true)] out int? serialNum);
        string GetFirmwareNameString();
        void SetPartNumber(string partNum);
    }
}
