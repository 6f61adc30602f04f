/*
 * Declares internal creation seams for the node model. One factory wraps a native cliINode in an
 * INode. One builds a single parameter object from a node, its parameter info and a write-access
 * provider. One builds a node's common commands, keyed by CommandKeysEnum.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Brakes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;

namespace Syraren.Applications.ClearView.Model.Nodes
{

    internal interface INodeFactory
    {
        INode CreateINode(cliINode node);
    }

    internal interface INodeParamGenerator
    {
        /// <summary>
        /// The write-access provider is passed in, so one provider can be shared by every parameter
        /// of a node and its WriteAccessChanged event can reach all of them.
        /// </summary>
        IParameterBase CreateParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider);
    }
}

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal interface ICommonCommandsFactory
    {
        /// <summary>
        /// The result is a Dictionary, so each CommandKeysEnum key maps to at most one command for
        /// a node; the commands get the access level, the parameter collection and the native node
        /// as inputs.
        /// </summary>
        Dictionary<CommandKeysEnum, INodeCommand> CreateCommonCommands(INodeAccessLevel accessLevel, IParamCollection paramCollection, cliINode clinode);
    }
}
