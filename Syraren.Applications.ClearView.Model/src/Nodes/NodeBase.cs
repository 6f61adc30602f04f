/*
 * Wraps one connected drive as an INode. The constructor caches the drive's identity and network
 * source and builds an access-level tracker. It then fills a parameter table from the drive's
 * parameter info in parallel, creates a command factory and an event listener, and fails unless a
 * node-filename parameter exists. Every public accessor checks IsDisposed first and falls back to
 * an empty list, null, false or a fixed enum value once disposed. Derived classes add parameters
 * through AddApplicationParams and assign the subsystem properties, which Dispose releases after
 * raising Disposing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Proprietary.CommandProtocol;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Base node implementation, there should never be a direct inherite, polymorphism should only be used between 
    /// the interface level and its direct inheritor
    /// </summary>
    internal abstract class NodeBase : INode
    {
        #region Fields

        protected const string FW_NAME_FALLBACK = "UNKNOWN";

        /// <summary>
        /// Read once in the constructor from the node's port; NetworkSource returns this cached
        /// value rather than asking the port again.
        /// </summary>
        private readonly cliNodeNetSource m_networkSource;

        protected readonly cliISetup m_cliISetup;
        protected readonly IParameterTable m_paramTable;
        protected readonly cliINode m_node;
        private readonly INodeParamGenerator m_nodeParamGenerator;
        private readonly EventListener m_eventListener;

        /// <summary>
        /// Assigned by the constructor's TryGetParam call, and construction throws if it can't be
        /// found, so it is set in any live instance. Save and load refresh it after the drive's
        /// configuration changes.
        /// </summary>
        protected readonly IParameter<string> m_nodeFilename;

        #endregion

        #region Abstract Functions
        public abstract string GetFirmwareNameString();
        /// <summary>
        /// Called from the base constructor through CreateNodeParamCollection, after the generated
        /// parameters are collected and before the table is built. It therefore runs before the
        /// derived constructor's body, so an override can't rely on fields that body assigns.
        /// </summary>
        protected abstract void AddApplicationParams(cliINode node, IList<INodeParameterBase> parameters);

        #endregion
        #region Constructors

        public NodeBase(cliINode node) : this(node, new NodeParamGenerator())
        {
        }

        internal NodeBase(cliINode node, INodeParamGenerator paramGenerator)
        {
            m_node = node;
            m_nodeParamGenerator = paramGenerator;

            m_networkSource = m_node.Port.GetNetworkSource();

            m_cliISetup = m_node.Setup;

            NodeID = m_node.Info.Ex.NodeID;
            HardwarePlatform = m_node.Info.Ex.HardwarePlatform;

            // The address is converted with the invariant culture, so the result doesn't depend on
            // the user's locale.
            Address = new NodeAddress(Convert.ToInt32(node.Info.Ex.Addr, CultureInfo.InvariantCulture));

            // Created before the parameter table because CreateNodeParamCollection hands it to
            // every parameter's ScWriteAccessProvider.
            NodeAccessLevel = new AccessLevel.NodeAccessLevel(m_node, this.Address);

            m_paramTable = CreateNodeParamCollection(node, NodeAccessLevel);
            this.CommandFactory = new Commands.CommandFactory(NodeAccessLevel, this, m_node);

            m_eventListener = new EventListener(Address, this, NodeID);
            
            // Runs last, once m_paramTable is set; a drive whose table lacks the node-filename
            // string parameter fails construction with DriveNotFoundException.
            if (!this.TryGetParam<string>(ParameterKeys.MotorFilename, out m_nodeFilename))
            {
                throw new DriveNotFoundException();
            }
        }
        #endregion

        #region Members
        private readonly WeakEvent<EventArgs> m_resetExecuting = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_resetExecuted = new WeakEvent<EventArgs>();

        private readonly WeakEvent<EventArgs> m_disposing = new WeakEvent<EventArgs>();


        #endregion
        #region Parameter


        /// <summary>
        /// After disposal every key maps to the table's ParameterKeys.Null entry instead of the
        /// requested one.
        /// </summary>
        public INodeParameterBase this[ParameterKeys key]
        {
            get
            {
                if (IsDisposed)
                {
                    return m_paramTable[ParameterKeys.Null];
                }

                return this.m_paramTable[key];
            }
        }
        public IEnumerable<INodeParameterBase> NodeParameters
        {
            get
            {
                if (IsDisposed)
                {
                    // A fresh empty list lets callers still enumerate a disposed node.
                    return new List<INodeParameterBase>();
                }

                return this.m_paramTable.NodeParameters;
            }
        }

        /// <summary>
        /// Attempts to get a accessible param with the type <see cref="IParameter{T}"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out IParameter<T>? parameter) where T : IConvertible, IComparable
        {
            // Each TryGet overload below follows the same rule: after disposal it returns false
            // with a null out value, otherwise it defers to the parameter table's matching
            // overload.
            if (IsDisposed)
            {
                parameter = null;
                return false;
            }

            return this.m_paramTable.TryGetParam<T>(key, out parameter);
        }

        /// <summary>
        /// Attempts to get a accessible param with the type <see cref="INodeParameter{T}"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out INodeParameter<T>? parameter) where T : IConvertible, IComparable
        {
            if (IsDisposed)
            {
                parameter = null;
                return false;
            }

            return this.m_paramTable.TryGetParam<T>(key, out parameter);
        }

        /// <summary>
        /// Attempts to get a accessible param with the type <see cref="IParameterBase"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="parameterBase"></param>
        /// <returns></returns>
        public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out IParameterBase? parameterBase)
        {
            if (IsDisposed)
            {
                parameterBase = null;
                return false;
            }

            return this.m_paramTable.TryGetParamBase(key, out parameterBase);
        }

        /// <summary>
        /// Attempts to get a accessible param with the type <see cref="INodeParameterBase"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="parameterBase"></param>
        /// <returns></returns>
        public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out INodeParameterBase? parameterBase)
        {
            if (IsDisposed)
            {
                parameterBase = null;
                return false;
            }

            return this.m_paramTable.TryGetParamBase(key, out parameterBase);
        }


        /// <summary>
        /// Attempts to get a accessible param with the type <see cref="IBitFieldParam"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out IBitFieldParam? parameter)
        {
            if (IsDisposed)
            {
                parameter = null;
                return false;
            }

            return this.m_paramTable.TryGetBitFieldParam(key, out parameter);
        }

        /// <summary>
        /// Attempts to get a accessible param with the type <see cref="INodeBitFieldParam"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out INodeBitFieldParam? parameter)
        {
            if (IsDisposed)
            {
                parameter = null;
                return false;
            }

            return this.m_paramTable.TryGetBitFieldParam(key, out parameter);
        }

        /// <summary>
        /// Attempts to get a accessible field with the type <see cref="IParamField"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fieldKey"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public void Add(INodeParameterBase parameter) => m_paramTable.Add(parameter);

        public bool TryGetField(ParameterKeys key, string fieldKey, [NotNullWhen(true)] out IParamField? field)
        {
            if (IsDisposed)
            {
                field = null;
                return false;
            }

            return this.m_paramTable.TryGetField(key, fieldKey, out field);
        }

        #endregion

        #region Members

        public NodeAddress Address { get; }

        /// <summary>
        /// Unlike NodeID and HardwarePlatform, which are cached at construction, the node type is
        /// read from the drive on every access; after disposal it reports ntUNKNOWN.
        /// </summary>
        public cliIInfo._nodeTypes NodeType
        {
            get
            {
                if (IsDisposed)
                {
                    return cliIInfo._nodeTypes.UNKNOWN;
                }

                return this.m_node.Info.NodeType();
            }
        }

        public cliNodeIds NodeID { get; }

        public cliMNOptionReg._hwPlatforms HardwarePlatform { get; }


        public AccessLevel.INodeAccessLevel NodeAccessLevel { get; }

        public void RefreshAccessLevel()
        {
            if (!IsDisposed)
            {
                NodeAccessLevel.Refresh();
            }
        }

        public cliNodeNetSource NetworkSource
        {
            get
            {
                if (IsDisposed)
                {
                    // A disposed node reports nnsNETWORK_TYPE_CNT instead of its cached source.
                    return cliNodeNetSource.nnsNETWORK_TYPE_CNT;
                }

                return m_networkSource;
            }
        }


        public Commands.ICommandFactory CommandFactory { get; protected set; }

        /// <summary>
        /// Derived classes assign these subsystems; any left null are skipped by Dispose.
        /// </summary>
        public MotionGenerator MotionGenerator { get; protected set; }

        public ITuningAdjuster TuningAdjuster { get; protected set; }

        public IRASManager RASManager { get; protected set; }

        public IIoControl IoControl { get; protected set; }

        public ISwScope Scope { get; protected set; }
        public IAutoTuner AutoTuner { get; protected set; }

        public ITuningSetup AccuracyEnhancementSetup { get; protected set; }
        public ITuningSetup RORefinementSetup { get; protected set; }
       
        /// <summary>
        /// Reads the drive's alert log into ErrorObjects that all share the run-time scale computed
        /// below. It then hides entries that come before the last Node Restart in list order. After
        /// disposal it returns an empty list.
        /// </summary>
        public IList<ErrorObject> GetExceptionHistory()
        {
            if (IsDisposed) return new List<ErrorObject>();

            double runTimePerHour = 0;
            // If the run-time parameter is missing, the scale stays 0. The hub's value is used as
            // is. For other nodes it is multiplied by 60 * 60 * 10 = 36000, which the inline notes
            // give as minutes, seconds and 0.1 s steps, so 2.0 becomes 72000.
            if (m_paramTable.TryGetParam<double>(ParameterKeys.Exceptions_RunTimePerHour, out IParameter<double> runTimePerHourParam))
            {
                runTimePerHourParam.Refresh();
                runTimePerHour = NodeID == cliNodeIds.NODEID_IP_HUB ? 
                    runTimePerHourParam.Value : 
                    runTimePerHourParam.Value * 60.0 /*60 mintues*/ * 60 /*60 seconds*/ * 10/*Every 0.1s*/;
            }
            List<ErrorObject> exceptions = new List<ErrorObject>();
            bool isReadingLogs = true;
            // Allows three restarts when the log changes during reading. After three E_BUSY
            // results, the partial list is discarded and a single error entry built from the last
            // error code is returned.
            int logRetryUser = 3;

            cliCNErrCode error = cliCNErrCode.MN_OK;
            while (isReadingLogs)
            {
                if (logRetryUser <= 0) //Report as error and return
                {
                    exceptions.Add(new ErrorObject(new cnException(error).Message, "Problem!"));
                    return exceptions;
                }

                uint time = 0;
                int alertBit = 0;
                // The first argument is true only while nothing has been collected, including
                // after an E_BUSY clears the list. isReadingLogs comes back false once the log is
                // exhausted, which ends the loop, and that final call adds no entry.
                error = m_node.AlertLogGet(exceptions.Count == 0, ref isReadingLogs, ref time, ref alertBit);
                if (error == cliCNErrCode.MN_ERR_RESOURCE_BUSY) //Log changed while reading break out and start over
                {
                    isReadingLogs = true;
                    exceptions.Clear();
                    logRetryUser--;
                    continue;
                }
                if (error != cliCNErrCode.MN_OK)
                {
                    cliExceptionForwarder exp = new cliExceptionForwarder(error);
                    continue;
                }
                if (isReadingLogs)
                {
                    exceptions.Add(new ErrorObject(this, alertBit, time, runTimePerHour));
                }
            }

            bool hasVisibleNodeRestart = false;

            // Walking backwards, entries stay visible until the first Node Restart met; that
            // restart stays visible and every entry before it, including earlier restarts, is
            // hidden. Example: [A, Restart, B, Restart, C] keeps C and the second Restart visible
            // and hides B, the first Restart and A.
            for (int i = exceptions.Count - 1; i >= 0; i--)
            {
                ErrorObject entry = exceptions[i];
                if (entry.ShortDescription.Equals("Node Restart", StringComparison.OrdinalIgnoreCase))
                {
                    entry.Visible = !hasVisibleNodeRestart;
                    hasVisibleNodeRestart = true;
                }
                else
                {
                    entry.Visible = !hasVisibleNodeRestart;
                }
            }

            return exceptions;
        }

        /// <summary>
        /// Saves through the setup interface, then refreshes the node-filename parameter so it
        /// shows the file the drive now reports; does nothing after disposal.
        /// </summary>
        public virtual void ConfigurationSave(string filePath)
        {
            if (!IsDisposed)
            {
                m_cliISetup.ConfigSave(filePath);
                m_nodeFilename?.Refresh();
            }
        }

        /// <summary>
        /// Same pattern as ConfigurationSave; reset is passed straight to ConfigLoad.
        /// </summary>
        public virtual void ConfigurationLoad(string filePath, bool reset = false)
        {
            if (!IsDisposed)
            {
                m_cliISetup.ConfigLoad(filePath, reset);
                m_nodeFilename?.Refresh();
            }
        }

        /// <summary>
        /// Reads a raw drive parameter by index; any exception yields null.
        /// </summary>
        public double? TryGetDriveParameterValue(ushort index)
        {
            try
            {
                return m_node.Info.Ex.Parameter(index);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Succeeds only when hardware revision, serial number and the PWBA field of the I/O
        /// testpoint are all available. The key joins the firmware name, the revision rounded away
        /// from zero to a whole number, and PWBA with hyphens: revision 2.5 with PWBA 7 gives
        /// NAME-3-7.
        /// </summary>
        public virtual bool GetKeyAndSerialNumber([NotNullWhen(true)] out string key, [NotNullWhen(true)] out int? serialNum)
        {
            if (this.TryGetParam<double>(ParameterKeys.HardwareRevision, out IParameter<double> node_hardware_revision) &&
                this.TryGetParam<int>(ParameterKeys.SerialNumber, out IParameter<int> node_serial_number) &&
                this.TryGetField(ParameterKeys.TestPointIo, "PWBA", out IParamField PWBA))
            {
                string nodeName = GetFirmwareNameString();
                key = $"{nodeName}-{Math.Round(node_hardware_revision.Value, 0, MidpointRounding.AwayFromZero)}-{PWBA.Value}";
                serialNum = node_serial_number.Value;
                return true;
            }
            key = null;
            serialNum = null;
            return false;
        }
        /// <summary>
        /// Writes a new model string only when the Node_Model parameter exists; otherwise it
        /// returns without doing anything.
        /// </summary>
        public void SetPartNumber(string newPN)
        {
            if (!this.TryGetParam<string>(ParameterKeys.PartNumber, out INodeParameter<string>? model))
            {
                return;
            }

            // The buffer handed to SetModel is always PartNumSize bytes, with text cut to
            // PartNumSize - 1 characters and the rest zero-filled. With PartNumSize 8, ABCDEFGHIJ
            // becomes ABCDEFG plus one zero byte, and AB becomes two bytes plus six zeros.
            int len = newPN.Length;
            if (len >= m_node.Info.Ex.PartNumSize)
            {
                newPN = newPN.Substring(0, m_node.Info.Ex.PartNumSize - 1);
                len = m_node.Info.Ex.PartNumSize - 1;
            }

            List<byte> bytes = new List<byte>(Encoding.UTF8.GetBytes(newPN));
            for (int i = len; i < m_node.Info.Ex.PartNumSize; i++)
                bytes.Add(0);

            // A failed write throws IOException carrying the driver's error message; the model
            // parameter is refreshed only after a successful write.
            cliCNErrCode err = m_node.Info.SetModel(bytes);
            if (err != cliCNErrCode.MN_OK)
                throw new IOException("SetPartNumber Failed P/N write. err: " +
                                      new cnException(err).Message);
            model.Refresh();
        }

        public IWeakEvent<EventArgs> ResetExecuting { get => m_resetExecuting; }
        public IWeakEvent<EventArgs> ResetExecuted { get => m_resetExecuted; }

        /// <summary>
        /// Requires an undisposed node with EXPERT access or higher; otherwise it raises a
        /// command-failed error instead of throwing. The access level held before the reset is
        /// captured and requested again afterwards, and ResetExecuting and ResetExecuted bracket
        /// the whole sequence.
        /// </summary>
        public void ResetNode()
        {
            if (IsDisposed || NodeAccessLevel.Current < sFndCLIWrapper.cliNodeAccessLevel.FULL)
            {
                HelperFunctions.RaiseCommandFailedError("ResetNode command cannot execute.");
                return;
            }

            m_resetExecuting.Invoke(this, EventArgs.Empty);
            cliNodeAccessLevel accessLevel = this.NodeAccessLevel.Current;
            m_node.ResetNode();
            NodeAccessLevel.RequestSetDiagnosticAccessLevel(accessLevel);
            m_resetExecuted.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same sequence as ResetNode, but it cold-restarts the whole port and needs no minimum
        /// access level.
        /// </summary>
        public void ResetNet()
        {
            if (IsDisposed)
            {
                HelperFunctions.RaiseCommandFailedError("ResetNet command cannot execute.");
                return;
            }

            m_resetExecuting.Invoke(this, EventArgs.Empty);
            cliNodeAccessLevel accessLevel = this.NodeAccessLevel.Current;
            m_node.Port.RestartCold();
            NodeAccessLevel.RequestSetDiagnosticAccessLevel(accessLevel);
            m_resetExecuted.Invoke(this, EventArgs.Empty);
        }


        #endregion

        #region IDisposable
        public bool IsDisposed { get; private set; }
        public IWeakEvent<EventArgs> Disposing { get => m_disposing; }

        /// <summary>
        /// Explicit interface implementation with an empty body, so calls through INode, such as
        /// the factory's, do nothing here.
        /// </summary>
        void INode.ConfigureBounds()
        {
            
        }

        /// <summary>
        /// Raises Disposing first, while the listener and subsystems still exist, and swallows any
        /// aggregated exception so the rest of the cleanup always runs. IsDisposed is set even when
        /// disposing is false, and from then on every accessor returns its fallback value.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        m_disposing.InvokeAggregateExceptions(this, EventArgs.Empty);
                    }
                    catch { }

                    m_eventListener.Dispose();
                    m_disposing.Dispose();

                    MotionGenerator?.Dispose();
                    TuningAdjuster?.Dispose();
                    Scope?.Dispose();
                    RASManager?.Dispose();
                    IoControl?.Dispose();
                    AccuracyEnhancementSetup?.Dispose();
                    RORefinementSetup?.Dispose();
                    AutoTuner?.Dispose();
                }

                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only STEP and IP node types get parameters; any other type logs a warning and gets an
        /// empty table.
        /// </summary>
        private IParameterTable CreateNodeParamCollection(cliINode node, INodeAccessLevel nodeAccessLevel)
        {
            cliIInfo._nodeTypes type = node.Info.NodeType();
            if (type == cliIInfo._nodeTypes.CLEARPATH_SC || type == cliIInfo._nodeTypes.CLEARPATH_SC_ADV || type == cliIInfo._nodeTypes.ntIP)
            {
                List<cliIParamInfo> paramsInfo = node.Info.Ex.ParamInfo;

                List<INodeParameterBase> parameters = new List<INodeParameterBase>();

                // Parameters are generated on up to three threads, so the shared list is locked on
                // each add and its order can differ between runs.
                ParallelOptions parallelOptions = new ParallelOptions
                {
                    MaxDegreeOfParallelism = 3
                };

                Parallel.ForEach(paramsInfo, parallelOptions, cliParamInfo =>
                {
                    IWriteAccessProvider writeAccessProvider = new ScWriteAccessProvider(nodeAccessLevel, cliParamInfo.WriteAccessLevel);
                    try
                    {
                        INodeParameterBase param = this.m_nodeParamGenerator.CreateParam(node, cliParamInfo, writeAccessProvider);

                        lock (parameters)
                        {
                            parameters.Add(param);
                        }
                    }
                    catch (ArgumentException) { }
                    catch (Exception ex)
                    {
                        TekLogger.LogWarn($"{nameof(CreateNodeParamCollection)} could not create parameter {cliParamInfo.ParamKey}: {ex.Message}");
                    }
                });

                // Runs after Parallel.ForEach returns, so derived additions see every generated
                // parameter and need no lock.
                AddApplicationParams(node, parameters);

                return new ParameterTable(parameters);
            }
            else
            {
                TekLogger.LogWarn($"{nameof(CreateNodeParamCollection)} Does not support node type {type}");
            }

            return new ParameterTable(Array.Empty<INodeParameterBase>());
        }

        #endregion
    }
}
