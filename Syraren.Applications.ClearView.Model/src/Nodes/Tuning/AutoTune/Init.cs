/*
 * Runs the first state of the auto-tune sequence. The constructor looks up the commands,
 * parameters and status fields the state needs, and throws if any required one is missing.
 * TransitionInto clamps the torque, velocity, acceleration and tracking limits, zeroes or seeds
 * gains, sets up the scope, syncs position and enables the drive. It also writes the step size,
 * step direction, home position and an optional half-step offset target into inputs.
 * PerformActions is then polled: it sends the pending offset move, then the pending home move,
 * waits for each to go idle with a refresh-then-throw timeout, and reports Completed once no move
 * is pending.
 */
using System;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using System.Diagnostics;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using DataAcquisition;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
	/// <summary>
	/// Sends the first move to the drive (if required), stores startup parameter values, and waits for the first move to complete.
	/// </summary>
	class Init : IAutoTuneState<Inputs, Outputs>, IDisposable
	{
		/// <summary>
		/// Returned by Status(); TransitionInto sets it to InProgress, and only PerformActions
		/// moves it to Completed, once no move is left pending.
		/// </summary>
		private StateStatus m_status;
		private bool m_disposed;
		private readonly Stopwatch m_stopwatch = new Stopwatch();
		/// <summary>
		/// Pending-move flags set by TransitionInto and cleared by PerformActions as each move is
		/// issued; the offset move is always sent before the home move.
		/// </summary>
		private bool m_sendOffsetMove;
		private bool m_sendHomeMove;
		/// <summary>
		/// Offset-move target: half a step from the current position, against the step direction.
		/// It is only meaningful while m_sendOffsetMove is set.
		/// </summary>
		private double m_offsetPosn;

		private readonly IParameterTable m_paramTable;
		private readonly cliIInfo._nodeTypes m_nodeType;
		private readonly AutoTuneUtilities m_autoTuneUtils;
		private readonly AutoTuneLogger m_atLogger;
		private readonly MotionGenerator m_motionGen;

		private readonly INodeCommand<int> m_absoluteMove;
		private readonly INodeCommand m_enableCommand;
		private readonly ISwScope m_scope;
		private readonly INodeCommand m_syncPosition;

		private readonly IParameter<double> m_busVoltMeas;
		private readonly IParameter<double> m_trqLim;
		private readonly IParameter<double> m_imax;
		private readonly IParameter<int> m_posnMeas;
		private readonly IParameter<int> m_trackingErrLim;
		private readonly IParameter<int> m_stepResActive;
		private readonly IParameter<double> m_speedLimit;
		private readonly IParameter<int> m_kfa;
		private readonly IParameter<int> m_kfv;
		private readonly IParameter<int> m_kfj;
		private readonly IFirmwareVersionParam m_firmwareVersion;
		private readonly IParameter<double> m_watchdogTime;
		private readonly INodeParameter<double> m_rmsPeak;
		/// <summary>
		/// Optional: the constructor ignores the result of its lookup, so it may be null and is
		/// null-tested before use.
		/// </summary>
		private readonly IParamField m_opModeFld;
		private readonly IParamField m_inOptFld;
		private readonly IParamField m_enabledFld;
		private readonly IParamField m_statusShutdownFld;
		private readonly IParamField m_notReadyFld;
		private readonly IParameter<double> m_velLimit;
		private readonly IParameter<double> m_accelLimit;
		/// <summary>
		/// Resolved only when an EtherCAT parameter table is supplied and null otherwise, hence the
		/// null-conditional call that zeroes it.
		/// </summary>
		private readonly IParameter<double> m_followingErrorTimeOut;
        /// <summary>
        /// Timeout for the current move, compared against m_stopwatch.ElapsedMilliseconds and
        /// recomputed from each move's target.
        /// </summary>
        private double m_moveTimeout;
        /// <summary>
        /// Lets a timed-out wait refresh the idle signal once before giving up; cleared whenever a
        /// new move is sent.
        /// </summary>
        private bool m_triedRefresh;

        /// <summary>
        /// Every command and parameter in the condition below is required; the first missing one
        /// aborts construction with InvalidOperationException.
        /// </summary>
        public Init(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, ISwScope scope, ICommandFactory commandFactory, MotionGenerator motionGen,
			cliIInfo._nodeTypes nodeType, cliNodeIds nodeId, AutoTuneLogger atLogger, IEcParameterTable ecParamTable)
		{
			// Save pointers
			m_paramTable = paramTable;
			m_nodeType = nodeType;
			m_autoTuneUtils = autoTuneUtils;
			m_atLogger = atLogger;
			m_scope = scope;

			// Get commands
			INodeCommand<int> absoluteMove = commandFactory.TryGetCommand<int>(CommandKey.AbsolutePositionMove);
			INodeCommand enableCommand = commandFactory.TryGetCommand(CommandKey.EnableRequestSet);
			INodeCommand syncPosition = commandFactory.TryGetCommand(CommandKey.SyncPosition);

			if (motionGen != null && absoluteMove != null && enableCommand != null && syncPosition != null
				// Get parameters
				&& m_paramTable.TryGetParam(ParameterKeys.BusVoltageMeas, out IParameter<double> busVoltMeas)
				&& m_paramTable.TryGetParam(ParameterKeys.TorqueLimit, out IParameter<double> trqLim)
				&& m_paramTable.TryGetParam(ParameterKeys.IMax, out IParameter<double> imax)
				&& m_paramTable.TryGetParam(ParameterKeys.PositionMeas, out IParameter<int> posnMeas)
				&& m_paramTable.TryGetParam(ParameterKeys.TrackingErrorLimit, out IParameter<int> trackingErrLim)
				&& m_paramTable.TryGetParam(ParameterKeys.StepResActive, out IParameter<int> stepResActive)
				&& m_paramTable.TryGetParam(ParameterKeys.SpeedLimit, out IParameter<double> speedLimit)
				&& m_paramTable.TryGetParam(ParameterKeys.Kfa, out IParameter<int> kfa)
				&& m_paramTable.TryGetParam(ParameterKeys.Kfv, out IParameter<int> kfv)
				&& m_paramTable.TryGetParam(ParameterKeys.Kfj, out IParameter<int> kfj)
				&& m_paramTable.TryGetParam(ParameterKeys.WatchdogTime, out IParameter<double> watchdogTime)
				&& m_paramTable.TryGetParam(ParameterKeys.RmsPeak, out INodeParameter<double> rmsPeak)
				&& m_paramTable.TryGetField(ParameterKeys.ConfigTune, "OptimizerRunning", out IParamField inOptFld)
				&& m_paramTable.TryGetField(ParameterKeys.Status1Rt, "Enabled", out IParamField enabledFld)
				&& m_paramTable.TryGetField(ParameterKeys.Status1Rt, "ShutdownState", out IParamField statusShutdownFld)
				&& m_paramTable.TryGetField(ParameterKeys.Status1Rt, "NotReady", out IParamField notReadyFld)
				&& m_paramTable.TryGetParam(ParameterKeys.VelocityLimit, out IParameter<double> velLimit)
				&& m_paramTable.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double> accelLimit)
				&& m_paramTable.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase paramFirmwareVersion)
				&& paramFirmwareVersion is IFirmwareVersionParam firmwareVersion
				)
			{
				// The mode field is optional, so the result of this lookup is ignored and
				// m_opModeFld stays null if the field is absent.
				m_paramTable.TryGetField(ParameterKeys.ConfigApp, "Mode", out m_opModeFld);

				// Save references to inputs that won't change
				m_motionGen = motionGen;
				m_absoluteMove = absoluteMove;
				m_enableCommand = enableCommand;
				m_syncPosition = syncPosition;
				m_busVoltMeas = busVoltMeas;
				m_trqLim = trqLim;
				m_imax = imax;
				m_posnMeas = posnMeas;
				m_trackingErrLim = trackingErrLim;
				m_stepResActive = stepResActive;
				m_speedLimit = speedLimit;
				m_kfa = kfa;
				m_kfv = kfv;
				m_kfj = kfj;

				m_firmwareVersion = firmwareVersion;
				m_watchdogTime = watchdogTime;
				m_rmsPeak = rmsPeak;
				m_inOptFld = inOptFld;
				m_enabledFld = enabledFld;
				m_statusShutdownFld = statusShutdownFld;
				m_notReadyFld = notReadyFld;
				m_velLimit = velLimit;
				m_accelLimit = accelLimit;

			}
			else
			{
				absoluteMove?.Dispose();
				enableCommand?.Dispose();
				syncPosition?.Dispose();
				throw new InvalidOperationException("Error initializing AutoTune - Init: Node Parameter or Command missing.");
			}

			if (ecParamTable != null)
			{
				//EtherCat follow error timeout
				ecParamTable.TryGetParam(0x6066U, 0U, out m_followingErrorTimeOut);
			}
		}

		public AtMajorState AutoTuneState()
		{
			return AtMajorState.Init;
		}

		public StateStatus Status()
		{
			return m_status;
		}

		/// <summary>
		/// Resets per-run state and writes the motion plan into inputs. It must run before
		/// PerformActions because it decides which moves are pending.
		/// </summary>
		public void TransitionInto(Inputs inputs, ref Outputs outputs)
		{
			// This is always the first state called, so we must set InProgress
			m_status = StateStatus.InProgress;

			m_motionGen.MotionType = MotionTypes.Position;

			// Clear flags
			m_sendHomeMove = false;
			m_sendOffsetMove = false;

			// Initialize inputs
			inputs.WaitForIdle = false;
			// WaitForIdle starts false so the first PerformActions call can issue a move at once.
			inputs.StepRmsIncrease = 0;
			inputs.ResonanceMoveComplete = true;
			inputs.StepRespComplete = true;
			inputs.FullStrokeStarted = false;
			inputs.DetectLowResonances = true;
			inputs.DetuneTorque = false;

			// Store ExpertRAS setting so other tasks can decide whether to use their own RAS settings or Autotune's
			if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "ExpertRAS", out IParamField statusReportRT1ExpertRAS))
			{
				// Keeps the prior ExpertRAS value before forcing it to 1, so later states can tell
				// what the value was originally.
				inputs.InitExpertRas = statusReportRT1ExpertRAS.Value;
				statusReportRT1ExpertRAS.ValueSetRequest(1);
			}

			if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "UseVelocityController", out IParamField statusReportRT1UseVelocityController))
			{
				statusReportRT1UseVelocityController.ValueSetRequest(0);
			}

			//
			// Constrain torque depending on this node's bus voltage
			//

			double nodeVoltage = m_busVoltMeas.Value;
			// Scales the theoretical maximum current by bus voltage: at 24 V the factor is (24 -
			// 18) / 12 = 0.5, so an imax of 10 caps the torque limit at 5, and at 30 V the factor
			// reaches 1.
			double gainFactor = (nodeVoltage - 18.0) / 12; // drive torque gain increases 1 percent for every 0.12V above 18.0 VDC.
			double torqueLimitMax = gainFactor * m_imax.Value;

			// Save torque limit parameter value if above the constrained maximum
			// (Change this param value before rudimentary tuning and safety checks below!)
			if (m_trqLim.Value > torqueLimitMax)
			{
				m_trqLim.ValueSetRequest(torqueLimitMax);
			}

			//
			// Constrain torque lim to autotune max (not factory max) if necessary
			//
            if (m_paramTable.TryGetParam(ParameterKeys.AutoTuneMaxTorque, out IParameter<double> atMaxParam))
            {
				// A non-positive autotune maximum counts as unset; otherwise the lower of it and
				// the voltage-derived limit wins.
				if ((atMaxParam.Value > 0) && (atMaxParam.Value < m_trqLim.Value))
				{
					m_trqLim.ValueSetRequest(atMaxParam.Value);
				}
            }
			
			// Assume an arbitrary step size for moves based on the node's maximum step resolution
			// Reduce the step size if the range of motion is less.
			// (Must compute step size after TORQUE_LIM is adjusted to limiting maximum!)
			inputs.PosnStepSize = Math.Min((m_stepResActive.Value * 30) / 360, (inputs.StrokeMax - inputs.StrokeMin) / 3);

			// Set HomePosition appropriately

			bool noHomeMove = inputs.TuneTorque || inputs.FindSpecMove || inputs.CapturePosnStim || inputs.CaptureProfMove;

			// Torque tuning, spec-move search and position or profile capture leave the axis where
			// it is, so the offset and home positioning below skips them.
			m_sendHomeMove = !noHomeMove;

			// Store current position - this parameter *might* have just been reloaded
			m_posnMeas.Refresh();
			// Refreshing first makes the default home match the drive's actual position; modes
			// without a home move keep this value.
			inputs.HomePosition = m_posnMeas.Value; // Default to current position, so return from expert tuning offsets by 0

			// Stop any active data acquisitions to avoid data being acquired during AT step move or update commands.
			// Hopefully the user isn't trying to rerun AT while a scope capture is active, but that shouldn't hurt.
			m_scope.StopDataAcquisition();

			//
			// Select scope mode - has to happen early in order for the sample rates to be set at start up
			//
			m_scope.AcquisitionMode = AcqMode.DualChannel;

			// Set speed and accel limit to be higher than default but still within safe movement range.
			// (These are autotune-only settings -- not written as permanent parameters unless the user approves)
			double calcVelLimit = Math.Min(4 * m_stepResActive.Value * inputs.ScaleVelAccFactor, (m_speedLimit.Value * 0.75));
            // Takes the smallest of three speed limits. With 6400 steps per 360 degrees, a scale
            // factor of 1 and an operating limit of 20000, the candidates are 25600 and 15000, and
            // SpeedMax(1) may lower the result further. Acceleration is then requested at twice
            // the velocity limit.
            calcVelLimit = Math.Min(calcVelLimit, m_autoTuneUtils.SpeedMax(1));
            m_velLimit.ValueSetRequest(calcVelLimit);
            m_accelLimit.ValueSetRequest(2 * m_velLimit.Value);

			// Increase the tracking limit high enough not to be an issue.
			// (This is an autotune-only setting -- not a permanent parameters unless the user approves)
			m_trackingErrLim.ValueSetRequest(m_stepResActive.Value); // 360 degrees of error allowed

			// Disable following error timeout.
			m_followingErrorTimeOut?.ValueSetRequest(0);

			// Compute if we have sufficient room to move half a step forward or backward

			if (!inputs.Unidirectional && !noHomeMove)
			{
				// The step is 30 degrees' worth of the active step resolution, using integer
				// division, or a third of the stroke if that is smaller: 6400 steps and a 0 to
				// 1200 stroke give min(533, 400) = 400.
				m_sendOffsetMove = true;

				// Move in the dir of center
				inputs.StepDirPositive = (m_posnMeas.Value < ((inputs.StrokeMin + inputs.StrokeMax) / 2));
				if (!inputs.StepDirPositive)
				{
					// The step is negated so it points toward mid-stroke. Example: position 700,
					// stroke 0 to 1000, step 300. Since 700 is past mid-stroke 500, the step
					// becomes -300. The full-step check tests 700 + 300 = 1000, which is in range,
					// so the offset target is 700 + 150 = 850.
					inputs.PosnStepSize = -inputs.PosnStepSize;
				}
				// Check if the offset move is in range also
				if (((m_posnMeas.Value - inputs.PosnStepSize) < inputs.StrokeMin) ||
					((m_posnMeas.Value - inputs.PosnStepSize) > inputs.StrokeMax))
				{
					// Can't move that direction, so don't
					m_sendOffsetMove = false;
				}
				else
				{
					// Save position for later move
					m_offsetPosn = m_posnMeas.Value - (0.5 * inputs.PosnStepSize);
				}
			}
			else if (!inputs.Unidirectional)
			{
				// Bidirectional and TuneTorque == true, so we can't move offset (if it's true, is HomePosition just the current position?)
				inputs.StepDirPositive = (m_posnMeas.Value < ((inputs.StrokeMin + inputs.StrokeMax) / 2));
			}
			// else we're in uni-directional with or without TuneTorque, and don't move offset.

			// Determine the correct direction for our step move 
			if (!noHomeMove && !m_sendOffsetMove)
			{
				// Reached in unidirectional mode, or in bidirectional mode when the offset range
				// check failed; HomePosition becomes one step from the current position.
				if (inputs.Unidirectional)
				{
					// Check that it's not in the wrong dir
					if (!inputs.StepDirPositive)
					{
						// In unidirectional mode StepDirPositive is taken from the caller, since
						// only the bidirectional branches above set it.
						inputs.PosnStepSize = -inputs.PosnStepSize;
					}
					inputs.HomePosition = m_posnMeas.Value + inputs.PosnStepSize;
				}
				else
				{
					// The step has already been signed toward mid-stroke. If stepping that way
					// would reach StrokeMax, home is placed one step the other way instead.
					if ((m_posnMeas.Value + inputs.PosnStepSize) >= inputs.StrokeMax)
					{
						// Can't safely take a step in the pos dir
						inputs.HomePosition = m_posnMeas.Value - inputs.PosnStepSize;
					}
					else
					{
						// Step distance is in range, so use it
						inputs.HomePosition = m_posnMeas.Value + inputs.PosnStepSize;
					}
				}
			}

			// Prepare prior flag data, based on the most recent settings

      if (!noHomeMove)
      {
        // Gains change only when a home move runs: KvKp tuning seeds the starting gains; otherwise
        // each feed-forward term being tuned starts from zero.
        if (inputs.TuneKvKp)
        {
          m_autoTuneUtils.SetInitGains(inputs);
        }
        else
        {
          if (inputs.TuneKfa)
          {
            m_kfa.ValueSetRequest(0);
          }
          if (inputs.TuneKfv)
          {
            m_kfv.ValueSetRequest(0);
          }
          if (inputs.TuneKfj)
          {
            m_kfj.ValueSetRequest(0);
          }
        }
      }

			// Valos+ only - enable oversampling for lower freq components
			// EtherCAT node only - enable oversampling for lower freq components
			inputs.UseOverSampling = m_paramTable.TryGetField(ParameterKeys.ConfigHardware, "Scope Sampling", out IParamField statusScopeScopeSampling) ||
									(m_firmwareVersion.Major >= 2) && (m_nodeType == cliIInfo._nodeTypes.CLEARPATH_SC || m_nodeType == cliIInfo._nodeTypes.CLEARPATH_SC_ADV);

            // UseOverSampling above is true when the scope sampling field exists, or on ClearPath-SC
            // nodes with firmware major version 2 or later, because && binds tighter than ||.
            m_watchdogTime.ValueSetRequest(9000); // zero disables watchdog, so use a big number instead

			// Bit 0x04 of LimitMode is recorded in SoftLimAtStart and then cleared for the run;
			// without the field, SoftLimAtStart is reported false.
			if (m_paramTable.TryGetField(ParameterKeys.ConfigApp, "LimitMode", out IParamField cfgLimLimitMode))
			{
				// Check if SLPE currently set
				outputs.SoftLimAtStart = (cfgLimLimitMode.Value & 0x04) != 0;

				// Clear the SLPE bit
				cfgLimLimitMode.ValueSetRequest((uint)(cfgLimLimitMode.Value & ~0x04UL));
			}
			else
			{
				outputs.SoftLimAtStart = false;
			}
			if (m_paramTable.TryGetField(ParameterKeys.ConfigHardware, "VRSEnable", out IParamField scopeDataSetupVrsEnable))
			{
				// Set to 0 if the hardware platform is 0 - VRS disabled
				if (m_paramTable.TryGetField(ParameterKeys.OptionRegister, "HwPlatform", out IParamField sysConfigHwPlatform))
				{
					// VRSEnable is requested as 1 only when HwPlatform is found and non-zero;
					// otherwise it is requested as 0.
					scopeDataSetupVrsEnable.ValueSetRequest(sysConfigHwPlatform.Value == 0 ? 0U : 1U);
				}
				else
				{
					scopeDataSetupVrsEnable.ValueSetRequest(0);
				}
			}

			// syncPosition sends a dedicated position sync command that works without disabling the hbridge
			if (!inputs.RepeatTest || inputs.TuneIteration == 0) // Don't sync position if doing a second pass
			{
                // Position is synced on every run when RepeatTest is false, and only on the first
                // iteration when it is true.
                m_syncPosition.Execute();
			}
			// Captured before the enable request below, so it reflects whether the drive was
			// enabled on entry.
			outputs.EnabledAtStart = m_enabledFld.Value == 1;
			// The autotune mode is requested only while the drive is disabled, and never when no
			// mode field exists; this happens before the enable command.
			if (m_opModeFld != null && m_enabledFld.Value == 0)
			{
				m_opModeFld.ValueSetRequest((uint)cliMotorOpModes.opmAUTOTUNE);
			}

			// Must update enable before checking PSOCommandPacket.cliResponseCodes.crInvalidEnableState in PerformActions
			m_enableCommand.Execute(); // Enable device

			// Load peak RMS from default.  When the brake RMS limit is breached, this parameter gets overwritten
			// with BrakeMaxIrms.  This causes AT to produce terrible torque values or zero.
			m_rmsPeak.ReloadDefault();

			// Status is InProgress on every exit from this method; only PerformActions advances
			// it.
			m_status = StateStatus.InProgress;
		}

		/// <summary>
		/// Polled repeatedly. Each call does one of four things: bails out on a drive shutdown,
		/// waits on the previous move, issues the next pending move, or marks the state Completed
		/// when nothing is left.
		/// </summary>
		public void PerformActions(Inputs inputs, ref Outputs outputs)
		{
			// Force OS in for ValosPlus - only affects Valos
			// (Once changed to OS they are latched until removed by AT cleanup.)
			m_inOptFld.ValueSetRequest(1);

			// Catch if drive fault occurs - happens if disabled in Init
			// Catch if NotReady bit gets set - removes the high gain values before they start up
			if (m_statusShutdownFld.Value == (uint)cliMotorStatusOperationShutdownState.Fault ||
                m_notReadyFld.Value == 1)
			{
				// A shutdown fault or NotReady requests disable and returns without advancing, so
				// status stays InProgress and the check repeats on the next call.
				m_enabledFld.ValueSetRequest(0);
				return;
			}
			if (inputs.WaitForIdle)
            {
                if (m_autoTuneUtils.MoveWentIdle)
				{
					inputs.WaitForIdle = false;
					m_stopwatch.Reset();
                }
                else
                {
                    // The first expiry only asks for the idle signal to be refreshed and keeps the
                    // stopwatch running, so the next call still past the limit logs and throws
                    // TimeoutException. Example: with a 2000 ms timeout, a call at 2010 ms
                    // refreshes, and a later call with still no idle throws.
                    if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
                    {
                        if (!m_triedRefresh)
                        {
                            m_triedRefresh = true;
                            m_autoTuneUtils.RefreshMoveWentIdle();
                        }
                        else
                        {
                            m_stopwatch.Reset();
                            m_atLogger.LogStatus("Init Error", "Spent too much time waiting for move idle.");
                            // We have timed out waiting for Autotune_MoveWentIdle signaling
                            // that a prior exp param move has completed.  We don't know why
                            // but we should throw an exception and not replace the prior move
                            // since a prior move wasn't completed.  No position or other
                            // parameter stuff has been changed yet.
                            Utilities.Logging.TekLogger.LogError("Spent too much time waiting for move idle.");
                            throw new TimeoutException("Spent too much time waiting for move idle.");
                        }
                    }
                    // Returning here keeps any later pending move queued until idle is seen.
                    return; // don't start new moves until the previous move completes
                }
			}

			if (m_sendOffsetMove)
			{
                // For offset move, must refresh the HaveRefSignal flag so that AbsMove completion is correctly detected.
                if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture())
				{
					// The offset move stays pending and is retried on the next call.
					return;
				}

                // The timeout and refresh flag are reset before the command, so the wait that
                // follows measures only this move.
                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout((int)m_offsetPosn, true);
				m_triedRefresh = false;
				m_sendOffsetMove = false;

				// Clear the "already completed" flag before each new move -- must wait for a new Absolute Move Completed
				m_autoTuneUtils.ClearLastMove();
				// WaitForIdle is raised before the move is commanded and the stopwatch restarted
				// just after, so the following calls wait on this move's idle signal.
				inputs.WaitForIdle = true;
				m_absoluteMove.Execute((int)m_offsetPosn);
				m_stopwatch.Restart();
			}
			else if (m_sendHomeMove)
			{
                if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture())
				{
					return;
				}

                // The home move only runs after any offset move has gone idle, and it targets the
                // HomePosition computed in TransitionInto.
                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(inputs.HomePosition, true);
				m_triedRefresh = false;
				m_sendHomeMove = false;

				// Clear the "already completed" flag before each new move -- must wait for a new Absolute Move Completed
				m_autoTuneUtils.ClearLastMove();
				inputs.WaitForIdle = true;
				m_absoluteMove.Execute(inputs.HomePosition);
				m_stopwatch.Restart();
			}
			else
			{
				// Others call the logStatus at the end of the perfromactions, we dont , starting with revised tunning sequence
				m_atLogger.LogStatus("Init", "");

				// All initialization complete
				m_status = StateStatus.Completed;
			}
		}

		/// <summary>
		/// Nothing is undone on exit; the limits and settings changed on entry stay as requested.
		/// </summary>
		public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
		{
		}

		#region IDisposable Support

		protected virtual void Dispose(bool disposing)
		{
			// The guard makes repeated Dispose calls do nothing. Only the three commands are
			// disposed, not the parameters or fields.
			if (!m_disposed)
			{
				if (disposing)
				{
					m_absoluteMove.Dispose();
					m_enableCommand.Dispose();
					m_syncPosition.Dispose();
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
		#endregion
	}
}
