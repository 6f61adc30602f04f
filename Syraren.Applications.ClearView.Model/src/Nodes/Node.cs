/*
 * Wraps one drive node from the native CLI layer and exposes its parameters, EtherCAT objects,
 * commands, tuning, scope, brake control and alert history through one object. The constructor
 * reads the hardware platform from the OptionReg HwPlatform field, builds the platform-specific
 * helpers, and then calls ConfigureBounds. ConfigureBounds sets min/max limits on dependent
 * parameters and subscribes recalculation handlers to the parameters those limits are derived
 * from, so later edits keep the limits current. Once Dispose sets IsDisposed, the accessors return
 * empty, null or fallback results instead of touching the native node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Brakes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.WeakEvents;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Nodes
{
	internal class Node : INode, IDisposable, IParamCollection, IEcParamCollection
	{
		private readonly sFndCLIWrapper.cliNodeNetSource m_networkSource;
		private readonly cliISetup m_cliISetup;
		private readonly IParamCollection m_paramCollection;
		private readonly IEcParamCollection m_ecParamCollection;
		private readonly ICommandShepherd m_commandShepherd;
		private readonly cliINode m_node;
		private readonly WeakEvent<EventArgs> m_disposing = new WeakEvent<EventArgs>();
		private readonly EventListener m_eventListener;
		/// <summary>
		/// Each entry pairs a parameter with the handler subscribed to it, so Dispose can remove
		/// exactly those subscriptions; the double and field lists below serve the same purpose.
		/// </summary>
		private readonly IList<(IParameter<int> Param, IWeakEvent<ValueChangedEventArgs<int>>.EventHandler Handler)> m_hookedIntParamEvents = new List<(IParameter<int> Param, IWeakEvent<ValueChangedEventArgs<int>>.EventHandler Handler)>();
		private readonly IList<(IParameter<double> Param, IWeakEvent<ValueChangedEventArgs<double>>.EventHandler Handler)> m_hookedDoubleParamEvents = new List<(IParameter<double> Param, IWeakEvent<ValueChangedEventArgs<double>>.EventHandler Handler)>();
		private readonly IList<(IParamField Field, IWeakEvent<ValueChangedEventArgs<uint>>.EventHandler Handler)> m_hookedFieldEvents = new List<(IParamField Field, IWeakEvent<ValueChangedEventArgs<uint>>.EventHandler Handler)>();
		/// <summary>
		/// EtherCAT subscriptions are kept as closures because IEcParameter handlers do not fit the
		/// typed tuple lists above.
		/// </summary>
		private readonly IList<Action> m_ecUnhookActions = new List<Action>();
		private readonly IParameter<string>? m_motorFilename;
		private const string FirmwareNameFallback = "UNKNOWN";
		private const uint MN_PART_NUM_SIZE = 25u;
		private const int OVER_TEMP_MAX_WITH_BLOWER = 85;

		public Node(cliINode node, IParamCollection paramCollection, ICommandShepherd commandShepherd, NodeAddress nodeAddress, AccessLevel.INodeAccessLevel accessLevel, cliNodeNetSource networkSource, cliISetup cliISetupParam, ITuningAdjuster tuningAdjuster, IRASManager rasManager, ISwScope scope, IAutoTuner autoTuner, IEcParamCollection ecParamCollection)
		{
			m_node = node;
			m_paramCollection = paramCollection;
			m_commandShepherd = commandShepherd;
			Address = nodeAddress;
			NodeAccessLevel = accessLevel;
			m_networkSource = networkSource;
			m_cliISetup = cliISetupParam;
			TuningAdjuster = tuningAdjuster;
			Scope = scope;
			AutoTuner = autoTuner;
			m_ecParamCollection = ecParamCollection;
			RASManager = rasManager;

			// Throws ArgumentException when OptionReg or its HwPlatform field is missing, so a
			// node without a readable platform is never constructed.
			var parameter = TestAndGetBitFieldParam(ParameterKeys.OptionReg);
			var field = TestAndGetField(parameter, "HwPlatform");
			HardwarePlatform = (cliMNOptionReg._hwPlatforms)(uint)field.Value;
			IsEtherCat = HardwarePlatform == cliMNOptionReg._hwPlatforms.EtherCat;
			// EtherCAT nodes get an output-control object built from the EtherCAT and regular
			// parameter collections; all other platforms get a BrakeControl around the native
			// port.
			BrakeControl = HardwarePlatform != cliMNOptionReg._hwPlatforms.EtherCat
				? new BrakeControl(m_node.Port.BrakeControl, NetworkSource, HardwarePlatform)
				: (IBrakeControl)new EcOutputControl(m_ecParamCollection, m_paramCollection, NodeAccessLevel);

			m_eventListener = new EventListener(Address, m_paramCollection, EventCollection.Instance);
			AccuracyEnhancementSetup = new AccuracyEnhancementSetup(m_node, m_paramCollection, Scope, m_commandShepherd, HardwarePlatform);
			RORefinementSetup = new ROSetup(m_node, m_paramCollection, Scope, m_commandShepherd, NodeAccessLevel);

			// m_motorFilename stays null when the parameter is absent; the configuration load and
			// save methods then skip the refresh.
			this.TryGetParam(ParameterKeys.MotorFilename, out m_motorFilename);

			// Runs last because the bound calculations branch on HardwarePlatform and read
			// parameters through accessors that need the collections assigned above.
			ConfigureBounds();
		}

		/// <summary>
		/// Also fails when the node is already disposed, because TryGetParamBase returns false in
		/// that state.
		/// </summary>
		private IBitFieldParam TestAndGetBitFieldParam(ParameterKeys key)
		{
			if (TryGetParamBase(key, out IParameterBase? param)
				&& param is IBitFieldParam specificParam
				&& !IsDisposed)
			{
				return specificParam;
			}

			throw new ArgumentException($"Node must support the {key} parameter.");
		}

		private IParamField TestAndGetField(IBitFieldParam parameter, string fieldName)
		{
			if (parameter.TryGetField(fieldName, out IParamField? field)
				&& !IsDisposed)
			{
				return field;
			}

			throw new ArgumentException($"Node must support the {parameter.Key}.{fieldName} field.");
		}

		public NodeAddress Address { get; }

		/// <summary>
		/// Queries the native node on every read rather than caching, and reports Unknown after
		/// disposal.
		/// </summary>
		public cliIInfo._nodeTypes NodeType => IsDisposed ? cliIInfo._nodeTypes.Unknown : m_node.Info.NodeType();

		public cliMNOptionReg._hwPlatforms HardwarePlatform { get; }

		public bool IsEtherCat { get; }

		public cliNodeNetSource NetworkSource => IsDisposed ? cliNodeNetSource.Undetermined : m_networkSource;

		public AccessLevel.INodeAccessLevel NodeAccessLevel { get; }

		public IParameterBase this[ParameterKeys key]
		{
			get
			{
				// After disposal every key resolves to the NoParam entry of the collection rather
				// than the requested parameter.
				return IsDisposed ? m_paramCollection[ParameterKeys.NoParam] : m_paramCollection[key];
			}
		}

		public IEnumerable<IParameterBase> Parameters
		{
			get
			{
				if (IsDisposed)
				{
					IEnumerable<IParameterBase> temp = new List<IParameterBase>();
					return temp;
				}

				return m_paramCollection.Parameters;
			}
		}

		public IEnumerable<IEcParameterBase> EcParameters
		{
			get
			{
				if (IsDisposed)
				{
					IEnumerable<IEcParameterBase> temp = new List<IEcParameterBase>();
					return temp;
				}

				return m_ecParamCollection.EcParameters;
			}
		}

		public ICommandShepherd CommandShepherd => m_commandShepherd;

		public ITuningAdjuster TuningAdjuster { get; }

		public ISwScope Scope { get; }

		public IRASManager RASManager { get; }

		public IBrakeControl BrakeControl { get; }

		public bool IsDisposed { get; private set; }

		public IWeakEvent<EventArgs> Disposing => m_disposing;

		public void RefreshAccessLevel()
		{
			if (IsDisposed)
			{
				return;
			}

			NodeAccessLevel.Refresh();
		}

		public bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out IParameter<T>? parameter)
			where T : IConvertible, IComparable
		{
			if (IsDisposed)
			{
				parameter = null;
				return false;
			}

			return m_paramCollection.TryGetParam(key, out parameter);
		}

		public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out IBitFieldParam? parameter)
		{
			if (IsDisposed)
			{
				parameter = null;
				return false;
			}

			return m_paramCollection.TryGetBitFieldParam(key, out parameter);
		}

		public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out IParameterBase? parameterBase)
		{
			if (IsDisposed)
			{
				parameterBase = null;
				return false;
			}

			return m_paramCollection.TryGetParamBase(key, out parameterBase);
		}

		public bool TryGetField(ParameterKeys key, string fieldKey, [NotNullWhen(true)] out IParamField? field)
		{
			if (IsDisposed)
			{
				field = null;
				return false;
			}

			return m_paramCollection.TryGetField(key, fieldKey, out field);
		}

		public bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IEcParameter<T>? parameter)
			where T : IConvertible, IComparable
		{
			if (IsDisposed)
			{
				parameter = null;
				return false;
			}

			return m_ecParamCollection.TryGetParam(index, subindex, out parameter);
		}

		public bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IEcParameterBase? parameterBase)
		{
			if (IsDisposed)
			{
				parameterBase = null;
				return false;
			}

			return m_ecParamCollection.TryGetParamBase(index, subindex, out parameterBase);
		}

		/// <summary>
		/// Reads the drive's alert log one entry per call, restarting from the beginning whenever
		/// the collected list is empty, and returns the entries with visibility flags set.
		/// </summary>
		public IList<ErrorObject> GetExceptionHistory()
		{
			if (IsDisposed)
			{
				return new List<ErrorObject>();
			}

			// runningTime is the POT value scaled by 36000 (60*60*10); for example a POT of 2.5
			// gives 90000. It stays 0 when POT is absent.
			double runningTime = 0;
			if (m_paramCollection.TryGetParam(ParameterKeys.POT, out IParameter<double>? runningTimeParam))
			{
				runningTimeParam.Refresh();
				runningTime = runningTimeParam.Value * 60 * 60 * 10;
			}

			bool alertListMore = true;
			// A busy reply discards the partial list and restarts the read; after three busy
			// replies one error entry carrying the last code's message is returned instead of the
			// log.
			int retryCount = 3;
			cliCNErrCode retCode = cliCNErrCode.Success;
			IList<ErrorObject> alertList = new List<ErrorObject>();
			do
			{
				if (retryCount <= 0)
				{
					alertList.Add(new ErrorObject(new cnException(retCode).Message, "Problem!"));
					return alertList;
				}

				uint alertTime = 0;
				int alertCode = 0;
				// True only for the first read or right after a busy reset, so the native call
				// starts from the oldest entry again.
				var retryAlertHistory = alertList.Count == 0;
				retCode = m_node.AlertLogGet(retryAlertHistory, ref alertListMore, ref alertTime, ref alertCode);
				if (retCode == cliCNErrCode.ErrCodes_CNBusy)
				{
					// Forcing alertListMore keeps the do-while running after continue, which jumps
					// straight to the loop condition.
					alertListMore = true;
					alertList.Clear();
					retryCount--;
					continue;
				}
				else if (retCode != cliCNErrCode.Success)
				{
					new cliExceptionForwarder(retCode);
				}
				else if (alertListMore)
				{
					alertList.Add(new ErrorObject(this, alertCode, alertTime, runningTime));
				}
			} while (alertListMore);

			bool foundRestart = false;
			// Walks from the end of the list back to the front; entries up to and including the
			// first "Node Restart" met stay visible, and all earlier ones are hidden. For A,
			// Restart, B, Restart, C only C and the later Restart are visible.
			for (int index = alertList.Count - 1; index >= 0; index--)
			{
				ErrorObject alert = alertList[index];
				if (alert.ShortDescription.Equals("Node Restart"))
				{
					alert.Visible = !foundRestart;
					foundRestart = true;
				}
				else
				{
					alert.Visible = !foundRestart;
				}
			}

			return alertList;
		}

		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			try
			{
				// Subscribers run before IsDisposed is set, so they can still read parameters; any
				// exceptions they raise are swallowed so the disposal steps below always run.
				m_disposing.InvokeAggregateExceptions(this, EventArgs.Empty);
			}
			catch
			{
				// do not let field disposes take precendence
			}

			// From here on the accessors take their disposed paths.
			IsDisposed = true;

			Scope.Dispose();
			m_commandShepherd.Dispose();
			TuningAdjuster?.Dispose();
			RASManager.Dispose();
			AutoTuner.Dispose();
			BrakeControl.Dispose();

			m_eventListener.Dispose();
			m_disposing.Dispose();

			// Removes every subscription that ConfigureBounds recorded, so parameter objects stop
			// calling back into this node.
			foreach (var hookedEvent in m_hookedIntParamEvents)
			{
				hookedEvent.Param.ValueChanged.RemoveHandler(hookedEvent.Handler);
			}

			foreach (var hookedEvent in m_hookedDoubleParamEvents)
			{
				hookedEvent.Param.ValueChanged.RemoveHandler(hookedEvent.Handler);
			}

			foreach (var hookedEvent in m_hookedFieldEvents)
			{
				hookedEvent.Field.ValueChanged.RemoveHandler(hookedEvent.Handler);
			}

			foreach (var unhook in m_ecUnhookActions)
			{
				unhook();
			}
		}

		/// <summary>
		/// Refreshes the motor filename after saving because the native save can change that value.
		/// </summary>
		public void ConfigurationSave(string filePath)
		{
			if (!IsDisposed)
			{
				m_cliISetup.ConfigSave(filePath);
				m_motorFilename?.Refresh();
			}
		}

		public void ConfigurationLoad(string filePath, bool reset = false)
		{
			if (!IsDisposed)
			{
				m_cliISetup.ConfigLoad(filePath, reset);
				m_motorFilename?.Refresh();
			}
		}

		public cliIEtherCatParameter? GetEtherCatParam(ushort index)
		{
			if (IsDisposed)
			{
				return null;
			}

			try
			{
				return m_node.Info.Ex.GetEtherCatParameter(index);
			}
			catch (Exception)
			{
				// do nothing
			}

			return null;
		}

		/// <summary>
		/// Unlike the other accessors this does not check IsDisposed; any exception from the native
		/// call becomes null.
		/// </summary>
		public double? GetDriveParameterValue(ushort index)
		{
			try
			{
				return m_node.Info.Ex.Parameter(index);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Each Update method runs once here. When it set any limit, it is then subscribed to the
		/// ValueChanged events of its inputs, and each subscription is recorded for Dispose.
		/// </summary>
		private void ConfigureBounds()
		{
			// VelMax is capped at 2000000 on the Syraren platform and at 13000000 on every other
			// platform. This is set once and is not recalculated later.
			TrySetMax(ParameterKeys.VelMax, out IParameter<double>? _, HardwarePlatform == cliMNOptionReg._hwPlatforms.Syraren ? 2000000 : 13000000);

			// The acceleration, velocity, distance and in-range limits all derive from
			// MotorVelRef, so none of them are bound when it is absent.
			if (this.TryGetParam(ParameterKeys.MotorVelRef, out IParameter<int>? motorTau))
			{
				if (UpdateAccelParameters())
				{
					motorTau.ValueChanged.AddHandler(UpdateAccelParams_ValueChanged);
					m_hookedIntParamEvents.Add((motorTau, UpdateAccelParams_ValueChanged));
				}

				if (UpdateVelocityParameters() && this.TryGetParam(ParameterKeys.VelMax, out IParameter<double>? velMax))
				{
					velMax.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
					motorTau.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
					m_hookedDoubleParamEvents.Add((velMax, UpdateVelParams_ValueChanged));
					m_hookedIntParamEvents.Add((motorTau, UpdateVelParams_ValueChanged));
					// On EtherCAT nodes, a change to object 0x6080:00 also triggers the velocity
					// recalculation, because that object caps the EtherCAT velocity limits.
					if (HardwarePlatform == cliMNOptionReg._hwPlatforms.EtherCat && this.TryGetParam(0x6080, 0x00, out IEcParameter<double>? ecVelMax))
					{
						ecVelMax.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
						m_ecUnhookActions.Add(() => ecVelMax.ValueChanged.RemoveHandler(UpdateVelParams_ValueChanged));
					}
				}

				if (this.TryGetParam(ParameterKeys.EncoderCPR, out IParameter<int>? encoderPPR))
				{
					if (UpdateDistanceParameters())
					{
						motorTau.ValueChanged.AddHandler(UpdateDistParams_ValueChanged);
						encoderPPR.ValueChanged.AddHandler(UpdateDistParams_ValueChanged);
						m_hookedIntParamEvents.Add((motorTau, UpdateDistParams_ValueChanged));
						m_hookedIntParamEvents.Add((encoderPPR, UpdateDistParams_ValueChanged));
					}

					if (UpdateInRangeWin())
					{
						motorTau.ValueChanged.AddHandler(InRangeWin_ValueChanged);
						encoderPPR.ValueChanged.AddHandler(InRangeWin_ValueChanged);
						m_hookedIntParamEvents.Add((motorTau, InRangeWin_ValueChanged));
						m_hookedIntParamEvents.Add((encoderPPR, InRangeWin_ValueChanged));
					}
				}
			}

			if (UpdateRMSinteractions()
				&& this.TryGetParam(ParameterKeys.RMS, out IParameter<double>? iRms)
				&& this.TryGetParam(ParameterKeys.PeakCurrent, out IParameter<double>? iPeak))
			{
				iRms.ValueChanged.AddHandler(RMSInteractions_ValueChanged);
				iPeak.ValueChanged.AddHandler(RMSInteractions_ValueChanged);
				m_hookedDoubleParamEvents.Add((iRms, RMSInteractions_ValueChanged));
				m_hookedDoubleParamEvents.Add((iPeak, RMSInteractions_ValueChanged));
			}

			if (SetUserOverTempValue())
			{
				if (this.TryGetParam(ParameterKeys.AmpTempLimit, out IParameter<double>? ampTempLimit))
				{
					ampTempLimit.ValueChanged.AddHandler(OverTempValue_ValueChanged);
					m_hookedDoubleParamEvents.Add((ampTempLimit, OverTempValue_ValueChanged));
				}

				if (TryGetField(ParameterKeys.HwConfig, "UsingBlower", out IParamField? usingBlower))
				{
					usingBlower.ValueChanged.AddHandler(OverTempValue_ValueChanged);
					m_hookedFieldEvents.Add((usingBlower, OverTempValue_ValueChanged));
				}
			}

			if (this.TryGetParam(ParameterKeys.BusVoltLimit, out IParameter<double>? busVoltLimit))
			{
				// BusOverVolt may reach at most BusVoltLimit minus 5, such as 395 for a limit of
				// 400. This is set once and is not updated when the limit changes.
				TrySetMax(ParameterKeys.BusOverVolt, out IParameter<double>? busOverVolt, busVoltLimit.Value - 5);
			}

			if (this.TryGetParam(ParameterKeys.IMax, out IParameter<double>? iMax))
			{
				// Runs once directly because this handler has no bool result to decide whether to
				// subscribe.
				IMax_ValueChanged(this, EventArgs.Empty);
				iMax.ValueChanged.AddHandler(IMax_ValueChanged);
				m_hookedDoubleParamEvents.Add((iMax, IMax_ValueChanged));
			}

			// The guard only checks that IOperating exists. The handler also needs it to be a
			// double parameter, otherwise it does nothing.
			if (this.TryGetParam(ParameterKeys.IbTrip, out IParameter<double>? ibTrip)
				&& TryGetParamBase(ParameterKeys.IOperating, out IParameterBase? operatingCurrent))
			{
				IbTrip_ValueChanged(this, EventArgs.Empty);
				ibTrip.ValueChanged.AddHandler(IbTrip_ValueChanged);
				m_hookedDoubleParamEvents.Add((ibTrip, IbTrip_ValueChanged));
			}
		}

		private void UpdateAccelParams_ValueChanged(object sender, EventArgs args)
		{
			UpdateAccelParameters();
		}

		private bool UpdateAccelParameters()
		{
			if (!this.TryGetParam(ParameterKeys.MotorVelRef, out IParameter<int>? motorTau))
			{
				return false;
			}

			var accelParamList = new[]{
					ParameterKeys.AccelMax,
					ParameterKeys.DecelMax,
					ParameterKeys.AccelLimit,
					ParameterKeys.Jerk,
					ParameterKeys.ConstantAccel
				};
			bool modifiedSomething = false;
			// Both limits scale with MotorVelRef. For a value of 1000, min is about 33.33 and max
			// is about 333,333,333.3.
			double minTorque = motorTau.Value * (100.0 / 60 / 50);
			double maxTorque = motorTau.Value * (20.0 / 60 * 100 * 100 * 100);

			foreach (var bindKey in accelParamList)
			{
				// |= keeps true once any key was found, so one present parameter is enough to
				// report a change.
				modifiedSomething |= TrySetMinMax(bindKey, out IParameter<double>? _, minTorque, maxTorque);
			}

			if (HardwarePlatform == cliMNOptionReg._hwPlatforms.EtherCat)
			{
				// The EtherCAT object keeps the same minimum but uses a maximum of
				// MotorVelRef*5000000/60, for example about 83,333,333.3 when MotorVelRef is 1000.
				modifiedSomething |= TrySetMinMax(0x609A, 0, out IEcParameter<double>? _, minTorque, motorTau.Value * (5000000.0 / 60));
			}

			return modifiedSomething;
		}

		private void UpdateVelParams_ValueChanged(object sender, EventArgs args)
		{
			UpdateVelocityParameters();
		}

		private bool UpdateVelocityParameters()
		{
			if (!this.TryGetParam(ParameterKeys.MotorVelRef, out IParameter<int>? motorTau)
				|| !this.TryGetParam(ParameterKeys.VelMax, out IParameter<double>? velMax))
			{
				return false;
			}

			bool modifiedSomething = false;
			// With MotorVelRef 600 the step velReference is 1000 and velMin is 6.
			double velReference = motorTau.Value * 100.0 / 60.0;
			double velMin = 0.01 * motorTau.Value;
			double velMax2 = velMax.Value - velReference;
			// Subtracts one step and rounds the remainder to a whole number of steps, halves going
			// up. With VelMax 2000500 the remainder is 1999500, which is 1999.5 steps, so the
			// result is 2000000.
			velMax2 = Math.Round(velMax2 / velReference, MidpointRounding.AwayFromZero) * velReference;
			if (HardwarePlatform == cliMNOptionReg._hwPlatforms.EtherCat
				&& this.TryGetParam(0x6080, 0x00, out IEcParameter<double>? ecVelMax))
			{
				// On EtherCAT the upper limit is further reduced to MotorVelRef times the
				// 0x6080:00 value divided by 60 when that product is smaller.
				double maxVelocity = (motorTau.Value * ecVelMax.Value) / 60d;
				velMax2 = Math.Min(velMax2, maxVelocity);
				modifiedSomething |= TrySetMinMax(0x6099, 0x01, out IEcParameter<double>? _, velMin, velMax2);
				modifiedSomething |= TrySetMinMax(0x6099, 0x02, out IEcParameter<double>? _, velMin, velMax2);
			}

			var velParamList = new[]{
					ParameterKeys.HomingSpeedMove,
					ParameterKeys.HomingSpeedBackoff,
					ParameterKeys.JogSpeed,
					ParameterKeys.PositiveSpeedLimit,
					ParameterKeys.NegativeSpeedLimit,
					ParameterKeys.StopRate
				};

			foreach (var bindKey in velParamList)
			{
				modifiedSomething |= TrySetMinMax(bindKey, out IParameter<double>? _, velMin, velMax2);
			}

			return modifiedSomething;
		}
	
		private void UpdateDistParams_ValueChanged(object sender, EventArgs args)
		{
			UpdateDistanceParameters();
		}

		/// <summary>
		/// Applies one symmetric position range to up to six distance parameters and reports true
		/// when at least one of them exists.
		/// </summary>
		private bool UpdateDistanceParameters()
		{
			if (!this.TryGetParam(ParameterKeys.EncoderCPR, out IParameter<int>? encoderCpr)
				|| !this.TryGetParam(ParameterKeys.MotorVelRef, out IParameter<int>? motorTau))
			{
				return false;
			}

			int maxDistance;
			if (encoderCpr.Value > 0 && motorTau.Value > 0)
			{
				// With EncoderCPR 4000 and MotorVelRef 1000 the ratio is 4, giving 2^30/4 - 1 =
				// 268435455 and a minimum of -268435456.
				maxDistance = (int)((1 << 30) / ((double)encoderCpr.Value / motorTau.Value)) - 1;
			}
			else
			{
				// A zero or negative count on either input falls back to 8388607, which makes the
				// minimum -8388608.
				maxDistance = 8388607;
			}

			int minDistance = (-1 * maxDistance) - 1;

			this.TryGetParam(ParameterKeys.Dist0, out IParameter<int>? dist0);
			this.TryGetParam(ParameterKeys.ABDist0, out IParameter<int>? Abs0);
			this.TryGetParam(ParameterKeys.HomingZone, out IParameter<int>? hzp);
			this.TryGetParam(ParameterKeys.SoftPositionLimitPositive, out IParameter<int>? Splp);
			this.TryGetParam(ParameterKeys.SoftPositionLimitNegative, out IParameter<int>? Spln);
			this.TryGetParam(ParameterKeys.AbsPosReference, out IParameter<int>? Aref);
			IParameter<int>?[] calcedDistKeys = new IParameter<int>?[] { dist0, Abs0, hzp, Splp, Spln, Aref };

			bool modifiedSomething = false;
			foreach (var calcedDist in calcedDistKeys)
			{
				if (calcedDist is not null)
				{
					calcedDist.MaxValue = maxDistance;
					// Parameters in the Buses group get only an upper bound; their minimum is left
					// as it was.
					if (calcedDist.ParamGroup is not ParamGroups.Buses)
					{
						calcedDist.MinValue = minDistance;
					}

					calcedDist.UseMinMax = true;
					modifiedSomething = true;
				}
			}

			return modifiedSomething;
		}

		private void InRangeWin_ValueChanged(object sender, EventArgs args)
		{
			UpdateInRangeWin();
		}

		/// <summary>
		/// Requires EncoderCPR, MotorVelRef and the Firmware parameter. Throws when Firmware is not
		/// a FirmwareVersionParam and both counts are non-zero, which propagates out of the
		/// constructor or a ValueChanged handler.
		/// </summary>
		private bool UpdateInRangeWin()
		{
			if (!this.TryGetParam(ParameterKeys.EncoderCPR, out IParameter<int>? encoderCpr)
				|| !this.TryGetParam(ParameterKeys.MotorVelRef, out IParameter<int>? motorTau)
				|| !TryGetParamBase(ParameterKeys.Firmware, out IParameterBase? firmware))
			{
				return false;
			}

			bool modifiedSomething = false;
			// With no encoder counts, MaxOutputBitDepth is bounded at 32767 and the window
			// calculation below is skipped.
			if (this.TryGetParam(ParameterKeys.MaxOutputBitDepth, out IParameter<int>? TauBits) && encoderCpr.Value == 0)
			{
				TauBits.MaxValue = 32767;
				TauBits.UseMinMax = true;
				modifiedSomething = true;
			}

			if (encoderCpr.Value == 0 || motorTau.Value == 0)
			{
				return modifiedSomething;
			}

			if (firmware is FirmwareVersionParam)
			{
				// Integer division that is raised to at least 1. EncoderCPR 8000 over MotorVelRef
				// 1000 gives 8, while 500 over 1000 gives 0 and becomes 1.
				int cprMultiplier = encoderCpr.Value / motorTau.Value;
				if (cprMultiplier <= 0)
				{
					cprMultiplier = 1;
				}

				// For a multiplier of 8, a firmware code at or above 0x1601 yields int.MaxValue/8
				// = 268435455; otherwise the result is 32767/8 = 4095.
				int newInRangeMax = (m_node.Info.FirmwareVersionCode.Value() >= 0x1601)
					? (int.MaxValue / cprMultiplier)
					: (32767 / cprMultiplier);

				if (TauBits is not null)
				{
					TauBits.MaxValue = newInRangeMax;
					TauBits.UseMinMax = true;
					modifiedSomething = true;
				}

				// EtherCAT nodes bound only MaxOutputBitDepth with this value; InPosRangeWindow
				// keeps its previous limit.
				if(HardwarePlatform != cliMNOptionReg._hwPlatforms.EtherCat)
				{
					modifiedSomething |= TrySetMax(ParameterKeys.InPosRangeWindow, out IParameter<int>? _, newInRangeMax);
				}

				return modifiedSomething;
			}

			throw new Exception("Firmware Parameter could not be read.");
		}

		private void RMSInteractions_ValueChanged(object sender, EventArgs args)
		{
			UpdateRMSinteractions();
		}

		/// <summary>
		/// RMS current may not exceed the peak current; returns true whenever both parameters
		/// exist, even if no platform-specific limit applies.
		/// </summary>
		private bool UpdateRMSinteractions()
		{
			if (!this.TryGetParam(ParameterKeys.RMS, out IParameter<double>? iRms)
				|| !this.TryGetParam(ParameterKeys.PeakCurrent, out IParameter<double>? iPeak))
			{
				return false;
			}

			iRms.MaxValue = iPeak.Value;
			iRms.UseMinMax = true;

			// Im2tMax is also capped by the peak current, but only off the Syraren platform and
			// only when Inm0 exists as well.
			if (HardwarePlatform != cliMNOptionReg._hwPlatforms.Syraren
				&& this.TryGetParam(ParameterKeys.Inm0, out IParameter<double>? i12tWarn)
				&& this.TryGetParam(ParameterKeys.Im2tMax, out IParameter<double>? i12tLimit))
			{
				i12tLimit.MaxValue = iPeak.Value;
				i12tLimit.UseMinMax = true;
			}

			return true;
		}

		private void OverTempValue_ValueChanged(object sender, EventArgs args)
		{
			SetUserOverTempValue();
		}

		/// <summary>
		/// Caps OverTempValue by AmpTempLimit. When the HwConfig UsingBlower field reads 1, the cap
		/// is 85 instead.
		/// </summary>
		private bool SetUserOverTempValue()
		{
			if (!this.TryGetParam(ParameterKeys.OverTempValue, out IParameter<double>? overTempValue)
			   || !this.TryGetParam(ParameterKeys.AmpTempLimit, out IParameter<double>? ampTempLimit))
			{
				return false;
			}

			if (!TryGetField(ParameterKeys.HwConfig, "UsingBlower", out IParamField? usingBlower))
			{
				overTempValue.MaxValue = ampTempLimit.Value;
				overTempValue.UseMinMax = true;
			}
			else if (usingBlower.Value == 1)
			{
				// Clamp the over temp max if using the blower
				overTempValue.MaxValue = OVER_TEMP_MAX_WITH_BLOWER;
				overTempValue.UseMinMax = true;
				if (overTempValue.Value > OVER_TEMP_MAX_WITH_BLOWER)
				{
					// Lowering the limit does not change a value that is already stored, so a
					// value above 85 is also written down to 85.
					overTempValue.ValueSetRequest(OVER_TEMP_MAX_WITH_BLOWER);
				}
			}
			else
			{
				overTempValue.MaxValue = ampTempLimit.Value;
				overTempValue.UseMinMax = true;
			}

			return true;
		}

		private void IMax_ValueChanged(object sender, EventArgs args)
		{
			if (!this.TryGetParam(ParameterKeys.IMax, out IParameter<double>? iMax))
			{
				return;
			}

			// For an IMax of 10, VelocityErrorLimit becomes -10..10 and the integrator limit
			// becomes 0.1..10.
			TrySetMinMax(ParameterKeys.VelocityErrorLimit, out IParameter<double>? _, -1 * iMax.Value, iMax.Value);
			TrySetMinMax(ParameterKeys.VELoopIntegratorLimit, out IParameter<double>? _, 0.01 * iMax.Value, iMax.Value);

			var maxList = new[]
			{
				ParameterKeys.ControllerGain,
				ParameterKeys.AdaptiveControllerGain,
				ParameterKeys.LagFilter1,
				ParameterKeys.LagFilter2,
				ParameterKeys.LagFilter3
			};
			foreach (var key in maxList)
			{
				TrySetMax(key, out IParameter<double>? _, iMax.Value);
			}
		}

		private void IbTrip_ValueChanged(object sender, EventArgs args)
		{
			if (this.TryGetParam(ParameterKeys.IbTrip, out IParameter<double>? ibTrip)
				&& this.TryGetParam(ParameterKeys.IOperating, out IParameter<double>? operatingCurrent))
			{
					operatingCurrent.MaxValue = ibTrip.Value;
					operatingCurrent.UseMinMax = true;
			}
		}

		/// <summary>
		/// Sets both bounds and enables min/max checking; returns false without changing anything
		/// when the key is absent.
		/// </summary>
		private bool TrySetMinMax<T>(ParameterKeys key, [NotNullWhen(true)]out IParameter<T>? param, T min, T max)
			where T : IConvertible, IComparable
		{
			if (this.TryGetParam(key, out param))
			{
				param.MinValue = min;
				param.MaxValue = max;
				param.UseMinMax = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The EtherCAT overload sets only MinValue and MaxValue and does not touch any enable
		/// flag.
		/// </summary>
		private bool TrySetMinMax<T>(uint index, uint subindex, [NotNullWhen(true)] out IEcParameter<T>? param, T min, T max)
			where T : IConvertible, IComparable
		{
			if (this.TryGetParam(index, subindex, out param))
			{
				param.MinValue = min;
				param.MaxValue = max;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets only the upper bound, keeping whatever minimum the parameter already has.
		/// </summary>
		private bool TrySetMax<T>(ParameterKeys key, [NotNullWhen(true)] out IParameter<T>? param, T max)
			where T : IConvertible, IComparable
		{
			if (this.TryGetParam(key, out param))
			{
				param.MaxValue = max;
				param.UseMinMax = true;
				return true;
			}

			return false;
		}

		public ITuningSetup AccuracyEnhancementSetup { get; }

		public ITuningSetup RORefinementSetup { get; }
		public IAutoTuner AutoTuner { get; }

		/// <summary>
		/// The key joins the firmware name, IMax rounded half away from zero and the HardwareInfo
		/// PWBA field value. For example TEK32CP02, 6.5 and 12 give "TEK32CP02-7-12". It returns
		/// false if any of the three sources is missing.
		/// </summary>
		public bool GetKeyAndSerialNumber([NotNullWhen(true)]out string? key, [NotNullWhen(true)]out int? serialNum)
		{
			if (this.TryGetParam(ParameterKeys.IMax, out IParameter<double>? currentParam)
				&& this.TryGetParam(ParameterKeys.SerialNum, out IParameter<int>? serialNumParam)
				&& TryGetField(ParameterKeys.HardwareInfo, "PWBA", out IParamField? pwbaField))
			{
				string firmwareString = GetFirmwareNameString();
				key = string.Format("{0}-{1}-{2}", firmwareString, Math.Round(currentParam.Value, 0, MidpointRounding.AwayFromZero), pwbaField.Value);
				serialNum = serialNumParam.Value;
				return true;
			}

			key = null;
			serialNum = null;
			return false;
		}

		public string GetFirmwareNameString()
		{
			// Takes the first two raw bytes of drive parameter 0 in machine byte order; the high
			// byte selects the name and the low byte is printed with at least two digits. An id of
			// 0x0B05 gives "TEK32CP05".
			ushort id = BitConverter.ToUInt16(m_node.Info.Ex.ParameterRaw(0));
			int firmwareStyle = id & 0xff;
			switch (id >> 8)
			{
				case 8:
					return $"TEK32MD{firmwareStyle:00}";
				case 11:
					return $"TEK32CP{firmwareStyle:00}";
				case 12:
					return $"TEK32CS{firmwareStyle:00}";
				case 14:
					return $"TEK32GS{firmwareStyle:00}";
				case 15:
					return $"TEK32EC{firmwareStyle:00}";
			}

			// Returned for any high byte without a case above.
			return FirmwareNameFallback;
		}

		/// <summary>
		/// Writes a fixed 25-byte part-number buffer: up to 24 ASCII characters padded with zero
		/// bytes, so "ABC" becomes 3 bytes and 22 zeros. Longer input is truncated to 24 characters
		/// plus one terminating zero.
		/// </summary>
		public void SetPartNumber(string newPN)
		{
			if (!this.TryGetParam(ParameterKeys.PartNumber, out IParameter<string>? filenameParam))
			{
				return;
			}

			filenameParam.DriveParamIndex();

			int nameLength = newPN.Length;
			if (nameLength >= MN_PART_NUM_SIZE)
			{
				newPN = newPN.Substring(0, (int)MN_PART_NUM_SIZE - 1);
				nameLength = 24;
			}

			// Encoding.ASCII maps each character to one byte and replaces non-ASCII characters
			// with '?', so the byte count matches nameLength.
			List<byte> payload = new(Encoding.ASCII.GetBytes(newPN));
			for (int i = nameLength; i < MN_PART_NUM_SIZE; i++)
			{
				payload.Add(0);
			}

			cliCNErrCode ret = m_node.Info.SetModel(payload);
			if (ret != cliCNErrCode.Success)
			{
				// On failure the native error message is wrapped in an exception and the
				// PartNumber parameter is not refreshed.
				throw new Exception("SetPartNumber Failed P/N write. err: " + new cnException(ret).Message);
			}

			filenameParam.Refresh();
		}
	}
}
