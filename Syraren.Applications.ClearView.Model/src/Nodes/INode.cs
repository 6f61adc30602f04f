/*
 * Contract for one drive node. Besides its address, type, ID and hardware platform, it hands out
 * the node's services: commands, motion generation, tuning and two tuning setups, RAS management,
 * I/O, scope and auto-tuning. Parameters are read through the inherited IParameterTable members.
 * Configuration files can be saved and loaded by path, and resets and disposal are announced
 * through weak events.
 */
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.WeakEvents;
using NodeParamsEnum = sFndCLIWrapper.cliINodeConfigSetupInfo._nodeParam;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    public interface INode : IDisposable, IParameterTable
    {
        NodeAddress Address { get; }
        cliIInfo._nodeTypes NodeType { get; }
        cliNodeIds NodeID { get; }
        cliMNOptionReg._hwPlatforms HardwarePlatform { get; }
        INodeAccessLevel NodeAccessLevel { get; }
        void RefreshAccessLevel();
        cliNodeNetSource NetworkSource { get; }
        ICommandFactory CommandFactory { get; }
        MotionGenerator MotionGenerator { get; }
        ITuningAdjuster TuningAdjuster  { get; }
        IRASManager RASManager { get; }
        IIoControl IoControl { get; }
        ISwScope Scope { get; }
        IAutoTuner AutoTuner { get; }
        ITuningSetup AccuracyEnhancementSetup { get; }
        ITuningSetup RORefinementSetup { get; }

        IList<ErrorObject> GetExceptionHistory();

        void ConfigurationSave(string filePath);
        void ConfigurationLoad(string filePath, bool reset = false);

        double? TryGetDriveParameterValue(ushort index);

        /// <summary>
        /// Both out values are non-null whenever the method returns true, as the NotNullWhen
        /// attributes declare.
        /// </summary>
        bool GetKeyAndSerialNumber([NotNullWhen(true)]out string key, [NotNullWhen(true)]out int? serialNum);

        string GetFirmwareNameString();

        void SetPartNumber(string partNum);

        IWeakEvent<EventArgs> ResetExecuting { get; }
        IWeakEvent<EventArgs> ResetExecuted { get; }
        void ResetNode();

        void ResetNet();

        /// <summary>
        /// Indicates whether the node has been disposed. This condition may occur due to node removal as a result of a network reset.
        /// </summary>
        bool IsDisposed { get; }

        IWeakEvent<EventArgs> Disposing { get; }

        /// <summary>
        /// Configures the relative bounds for important nodeparameters.
        /// </summary>
        internal void ConfigureBounds();
    }
}
