/*
 * Builds a fully wired node object from a wrapper node handle. The handle's type, address and
 * network source are read first, then the parameter collection, which later pieces depend on. That
 * collection starts with parameters generated in parallel from the device's parameter infos, plus
 * application-level parameters computed here. On EtherCAT hardware it is rebuilt once more with
 * parameters backed by EtherCAT objects. Order matters: the command shepherd, tuning adjuster and
 * RAS manager get the collection from before that rebuild, while the scope, auto-tuner and Node
 * get the rebuilt one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;

namespace Syraren.Applications.ClearView.Model.Nodes
{
   internal class NodeFactory : INodeFactory
   {
      /// <summary>
      /// Values of the HwPlatform field in the HardwareConfigInt bit field. They decide which
      /// platform-specific parameters are added below.
      /// </summary>
      private const uint HwPlatformIpm = 2;
      private const uint HwPlatformEc = 3;

      private readonly ILogger<NodeFactory> m_logger = LoggerFactorySingleton.Instance.CreateLogger<NodeFactory>();
      /// <summary>
      /// Turns each device parameter info into a parameter object. It is supplied through the
      /// constructor, so a different generator can be injected.
      /// </summary>
      private readonly INodeParamGenerator m_nodeParamGenerator;

      public NodeFactory(INodeParamGenerator paramGenerator)
      {
         m_nodeParamGenerator = paramGenerator;
      }

      /// <summary>
      /// Uses the default NodeParamGenerator.
      /// </summary>
      public NodeFactory()
         : this(new NodeParamGenerator())
      {
      }

      public INode CreateINode(cliINode node)
      {
         var nodeType = node.Info.NodeType();
         var nodeAddress = new NodeAddress(Convert.ToInt32(node.Info.Ex.Addr));
         var nodeNetSource = node.Port.GetNetworkSource();
         // Create a new node access level
         var nodeAccessLevel = new NodeAccessLevel(node, nodeAddress);

         var paramCollection = CreateParamCollection(node, nodeType, nodeAccessLevel);

         var commandShepherd = CreateCommandShepherd(nodeAccessLevel, paramCollection, node);

         TuningAdjuster tuningAdjuster;
         // If TuningAdjuster construction throws for any reason, it is replaced by null. The
         // auto-tuner and Node then receive null and must cope with its absence.
         try
         {
            tuningAdjuster = new TuningAdjuster(node, paramCollection);
         }
         catch (Exception)
         {
            tuningAdjuster = null;
         }

         IRASManager rasManager = new RASManager(node, paramCollection);

         // Passed by ref because on EC hardware the collection is replaced. Everything created
         // after this line sees the EC-extended collection, and everything before it keeps the old
         // one.
         var ecParams = CreateEcParamCollection(node, ref paramCollection, nodeAccessLevel);

         var swScope = new SwScope(nodeAddress, paramCollection);
         IAutoTuner autoTuner = new AutoTuner(paramCollection, swScope, commandShepherd, tuningAdjuster, new AutoTuneSettings(), node);
         return new Node(node, paramCollection, commandShepherd, nodeAddress, nodeAccessLevel, nodeNetSource, node.Setup, tuningAdjuster, rasManager, swScope, autoTuner, ecParams);
      }

      /// <summary>
      /// Returns an empty EcParamCollection unless HardwareConfigInt is a BitFieldParam whose
      /// HwPlatform field equals HwPlatformEc. When it does match, it builds the EC parameters and
      /// rewrites the caller's collection to include EC-derived application parameters.
      /// </summary>
      private IEcParamCollection CreateEcParamCollection(cliINode node, ref IParamCollection paramCollection, INodeAccessLevel nodeAccessLevel)
      {
         var ecParameters = new List<IEcParameterBase>();

         // if EC Node 
         if (paramCollection[ParameterKeys.HardwareConfigInt] is BitFieldParam allMonitorData
             && allMonitorData.TryGetField("HwPlatform", out var field)
             && field.Value == HwPlatformEc)
         {
            var ecParamGenerator = new EcParamGenerator();
            // The TryGetParam result is not checked, so escType is passed on as whatever the call
            // leaves in it when the key is missing.
            paramCollection.TryGetParam(ParameterKeys.EcEscType, out IParameter<uint> escType);
            ecParameters = ecParamGenerator.GetEcParams(node, nodeAccessLevel, escType);

            // The existing parameters are copied to a list so EC-derived entries can be appended.
            // A new ParameterCollection is then built from the list and assigned back through the
            // ref argument.
            var asList = paramCollection.Parameters.ToList();
            AddApplicationParamsEc(asList, ecParameters);
            paramCollection = new ParameterCollection(asList);
         }

         return new EcParamCollection(ecParameters);
      }

      /// <summary>
      /// Creates an instance of <see cref="ParameterCollection" /> that provides a collection
      /// of <see cref="IParameterBase" /> instances and supporting data about those parameters
      /// that are provided.
      /// </summary>
      /// <returns>An initialized <see cref="ParameterCollection" /></returns>
      internal IParamCollection CreateParamCollection(cliINode node, cliIInfo._nodeTypes nodeType, INodeAccessLevel nodeAccessLevel)
      {
         List<cliIParamInfo> paramInfos = node.Info.Ex.ParamInfo;
         // Only Sc and ScH nodes get parameters. Any other type is logged and gets an empty
         // collection, so lookups on such a node find nothing.
         switch (nodeType)
         {
            case cliIInfo._nodeTypes.Sc:
            case cliIInfo._nodeTypes.ScH:
               return CreateParamCollectionSc(node, nodeAccessLevel, paramInfos);
            default:
               m_logger.LogWarning($"{nameof(CreateParamCollection)} Does not support node type {nodeType}");
               return new ParameterCollection(new IParameterBase[0]);
         }
      }

      internal IParamCollection CreateParamCollectionSc(cliINode node, INodeAccessLevel nodeAccessLevel, IEnumerable<cliIParamInfo> paramInfos)
      {
         var parameters = new List<IParameterBase>();

         // Lets go in parallel (for faster loading speed)
         Parallel.ForEach(paramInfos, new ParallelOptions {MaxDegreeOfParallelism = 3}, (tempCliParamInfo) =>
         {
            // Each parameter gets its own write-access provider, combining the node's current
            // access level with the level this parameter requires for writing.
            var localWriteAccessLevel = tempCliParamInfo.WriteAccessLevel;
            IWriteAccessProvider localWriteAccessProvider = new WriteAccessProvider(nodeAccessLevel, localWriteAccessLevel);
            try
            {
               var param = m_nodeParamGenerator.CreateParam(node, tempCliParamInfo, localWriteAccessProvider);
               // List<T> is not thread-safe and up to three workers add at once, so the lock is
               // required. The order of parameters in the list varies between runs.
               lock (parameters)
                  parameters.Add(param);
            }
            catch (ArgumentException e)
            {
               // Only ArgumentException is treated as an unsupported parameter and skipped. Any
               // other exception escapes Parallel.ForEach wrapped in an AggregateException and
               // aborts node creation.
               m_logger.LogDebug($"Unsupported parameter {tempCliParamInfo.ParamKey} was not added to the node. {e.Message}; {e.InnerException?.Message}");
            }
         });

         // Runs after the parallel loop finishes, so the derived parameters below can find the
         // device parameters already in the list.
         AddApplicationParams(node, parameters);

         return new ParameterCollection(parameters);
      }

      /// <summary>
      /// Most derived parameters receive the whole list, including entries added after them.
      /// </summary>
      private void AddApplicationParams(cliINode node, IList<IParameterBase> parameters)
      {
         // Add in the totalized status register
         if (parameters.FirstOrDefault(x => x.ParameterKey == ParameterKeys.StatusSw) != null)
         {
            parameters.Add(new StatusSwAccumReg(parameters));
         }

         // HwPlatform decides the extras. A value of 2 adds both RecommendedSpeedLimit and
         // DistIntoSwitch, a value of 3 adds neither, and any other value adds only
         // DistIntoSwitch. If HardwareConfigInt or its HwPlatform field is missing, none are
         // added.
         if (parameters.FirstOrDefault(x => x.ParameterKey == ParameterKeys.HardwareConfigInt) is IBitFieldParam allMonitorData)
         {
            if (allMonitorData.TryGetField("HwPlatform", out var field))
            {
               // IPM stuff
               if (field.Value == HwPlatformIpm)
               {
                  parameters.Add(new RecommendedSpeedLimit(parameters));
               }

               // not an EC drive
               if (field.Value != HwPlatformEc)
               {
                  parameters.Add(new DistIntoSwitch(parameters));
               }
            }
         }

         // Binary action
         parameters.Add(new InputActionsBitFieldParam(parameters));

         // Tuning params
         parameters.Add(new TuneAttackParam());
         parameters.Add(new TuneGStopParam());
         // Application level params
         parameters.Add(new RmsPeak(parameters));
         parameters.Add(new VelMeasFilt(parameters));

         // Rated speed is an 8-byte double in kRPM, shown with the product info group.
         var ratedSpeed = new ParamApplication<double>(ParameterKeys.Rds, 8, cliUnitTypes.Krpm, ParamGroups.ProductInfo);
         parameters.Add(ratedSpeed);

         // Base drive rate is a 4-byte int in hertz, given an initial value of 700000.
         var pwmRate = new ParamApplication<int>(ParameterKeys.BaseDriveRate, 4, cliUnitTypes.Hertz, ParamGroups.ProductInfo, null, false);
         pwmRate.ValueInitialize(700000);
         parameters.Add(pwmRate);

         // Scope params
         AddScopeParameters(node, parameters);
         AddTuningParams(parameters);
      }


      /// <summary>
      /// Returns early only when HwPlatform is present and not EC. A missing HardwareConfigInt or
      /// field falls through and still adds the EC parameters.
      /// </summary>
      private void AddApplicationParamsEc(IList<IParameterBase> parameters, IList<IEcParameterBase> ecParams)
      {
         // if not an EC drive
         if (parameters.FirstOrDefault(x => x.ParameterKey == ParameterKeys.HardwareConfigInt) is IBitFieldParam allMonitorData
            && allMonitorData.TryGetField("HwPlatform", out var field)
            && field.Value != HwPlatformEc)
            return;

         // We don't know the index, will calc it at runtime
         parameters.Add(new DistIntoSwitchEc(parameters, ecParams));

         // Each torque value is added only if a matching double-typed EC object exists. Otherwise
         // it is silently skipped.
         TryAddScaledEcParam(parameters, ecParams, 0x6072, 0, 0.1, ParameterKeys.EcMaxTorque, cliUnitTypes.Percent);
         TryAddScaledEcParam(parameters, ecParams, 0x60E0, 0, 0.1, ParameterKeys.EcPositiveTorqueLimit, cliUnitTypes.Percent);
         TryAddScaledEcParam(parameters, ecParams, 0x60E1, 0, 0.1, ParameterKeys.EcNegativeTorqueLimit, cliUnitTypes.Percent);
      }

      /// <summary>
      /// Looks for the first EC parameter with the given index and sub-index. It wraps that
      /// parameter with the scale, key and units only when the parameter is an
      /// IEcParameter&lt;double&gt;.
      /// </summary>
      private void TryAddScaledEcParam(IList<IParameterBase> parameters, ICollection<IEcParameterBase> ecParams, uint index, uint subIndex, double scale, ParameterKeys key, cliUnitTypes units = cliUnitTypes.None)
      {
         if (ecParams.FirstOrDefault(param => param.Index == index && param.SubIndex == subIndex) is IEcParameter<double> speedActual)
         {
            parameters.Add(new ScaledEcParam(speedActual, scale, key, units));
         }
      }

      /// <summary>
      /// Three scope channels are always added, and three more when the firmware version code is at
      /// least 0x2000. For example, code 0x1FFF yields three channels and 0x2000 yields six.
      /// </summary>
      private void AddScopeParameters(cliINode node, IList<IParameterBase> parameters)
      {
         IParameterBase parameter = new ParamApplication<double>(ParameterKeys.CommandPosition, 8, cliUnitTypes.None, ParamGroups.Scope);
         parameters.Add(parameter);
         parameter = new ParamApplication<double>(ParameterKeys.VelocityMeasured, 8, cliUnitTypes.Rpm, ParamGroups.Scope);
         parameters.Add(parameter);
         parameter = new ParamApplication<ushort>(ParameterKeys.List2Int, 2, cliUnitTypes.None, ParamGroups.Scope);
         parameters.Add(parameter);

         if (node.Info.FirmwareVersionCode.Value() >= 0x2000)
         {
            parameter = new ParamApplication<double>(ParameterKeys.AnalogInput, 8, cliUnitTypes.None, ParamGroups.Scope);
            parameters.Add(parameter);
            parameter = new ParamApplication<double>(ParameterKeys.VelocitySetpointFiltered, 8, cliUnitTypes.Rpm, ParamGroups.Scope);
            parameters.Add(parameter);
            parameter = new ParamApplication<ushort>(ParameterKeys.List3Int, 2, cliUnitTypes.None, ParamGroups.Scope);
            parameters.Add(parameter);
         }
      }

      /// <summary>
      /// Adds six 4-byte integer tuning values in the Tuning group, each with its display name.
      /// </summary>
      private void AddTuningParams(IList<IParameterBase> parameters)
      {
         parameters.Add(new ParamApplication<int>(ParameterKeys.EffKpOut, 4, cliUnitTypes.None, ParamGroups.Tuning, "Eff KpOut", false));
         parameters.Add(new ParamApplication<int>(ParameterKeys.EffKpZero, 4, cliUnitTypes.None, ParamGroups.Tuning, "Eff KpZero", false));
         parameters.Add(new ParamApplication<int>(ParameterKeys.EffKiOut, 4, cliUnitTypes.None, ParamGroups.Tuning, "Eff KiOut", false));
         parameters.Add(new ParamApplication<int>(ParameterKeys.EffKiZero, 4, cliUnitTypes.None, ParamGroups.Tuning, "Eff KiZero", false));
         parameters.Add(new ParamApplication<int>(ParameterKeys.Kii, 4, cliUnitTypes.None, ParamGroups.Tuning, "Eff Kii", false));
         parameters.Add(new ParamApplication<int>(ParameterKeys.Kip, 4, cliUnitTypes.None, ParamGroups.Tuning, "Eff Kip", false));
      }

      /// <summary>
      /// Kept internal and separate, so the shepherd can be created on its own from an access
      /// level, a collection and a node.
      /// </summary>
      internal ICommandShepherd CreateCommandShepherd(INodeAccessLevel nodeAccessLevel, IParamCollection paramCollection, cliINode node)
      {
         return new CommandShepherd(nodeAccessLevel, paramCollection, node);
      }

   }
}
