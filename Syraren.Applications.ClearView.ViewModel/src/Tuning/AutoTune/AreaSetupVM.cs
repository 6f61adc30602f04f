/*
 * Tracks how far the motor shaft travels during tuning setup and lets the user move it, either by
 * hand with the drive disabled or with a powered jog that ramps a voltage command on the drive.
 * StartAreaSetup sets the auto tuner's StrokeMin and StrokeMax to the current measured position
 * and subscribes to position changes. After that, each change widens the range and recomputes
 * progress, completion and bar colour. The jog commands set direction flags and start or restart a
 * background loop that polls every 10 ms while m_jogTimer runs. The commands and the loop share
 * the flags, the ramp base and the timer under m_lock, and StopAreaSetup zeroes the drive outputs
 * and detaches the position handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using static sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
	/// <summary>
	/// ViewModel of the sub view used to setup the area required to run the motor during the Auto Tune Wizard
	/// </summary>
	public class AreaSetupVM : ObservableObject, IDisposable
	{
		/// <summary>
		/// Guards the jog flags, m_voltCmdBase, the timer and the parameter writes shared by the UI
		/// commands and the jog loop; it is a Monitor lock, so PrepareForJog can take it again
		/// while a command already holds it.
		/// </summary>
		private readonly object m_lock = new();

		private readonly DriveStatusVM m_driveStatusVM;
		private AreaSetupType m_areaSetupStyle;
		private readonly IParameter<int> m_posnMeasParam;

		// Auto Tuner for passing values 
		private readonly IAutoTuner m_autoTuner;

		private readonly IParameter<double> m_rmsLimit;
		private readonly IParameter<double> m_motorOhms;
		private readonly IParameter<double> m_busAtEnable;

		private readonly IParameter<int> m_stepResActiveParam;

		// IO related Parameters for powered maneuver
		private readonly IParamField m_fldVoltQMode;
		private readonly IParameter<double> m_voltCmd;
		private readonly IParameter<double> m_velMeas;
		private readonly IParamField m_fldVoltQModeStopWhenPos;
		private readonly IParamField m_fldVoltQModeStopWhenNeg;
		private readonly IParameter<int> m_encDensity;

		// Powered Jog members
		private bool m_jogPositive;
		/// <summary>
		/// Set by JogStop; tells the jog loop to ramp against the current motion until measured
		/// velocity crosses zero, then clear all jog state.
		/// </summary>
		private bool m_jogStop;
		private bool m_jogNegative;

		/// <summary>
		/// Doubles as the jog loop's run flag: the loop runs only while the timer runs, so Stop or
		/// Reset from anywhere ends it at its next pass, and the elapsed time drives the voltage
		/// ramp.
		/// </summary>
		private readonly Stopwatch m_jogTimer;
		/// <summary>
		/// True from the start of a jog loop until it sees the timer stopped, under m_lock, so a
		/// jog that begins while the loop is still sleeping keeps that loop instead of starting a
		/// second one.
		/// </summary>
		private bool m_jogLoopRunning;

		/// <summary>
		/// Jog speed limit in the units of VelocityMeas, which the jog loop compares it against;
		/// set through MaxSpeed.
		/// </summary>
		private double m_jogMaxVel;
		/// <summary>
		/// Voltage command captured when a jog or stop begins; the ramp adds or subtracts
		/// elapsed-time terms from it.
		/// </summary>
		private double m_voltCmdBase;

		/// <summary>
		/// Throws InvalidOperationException if the node lacks any listed parameter or AppIoEnable
		/// field, so a constructed instance always holds all of them.
		/// </summary>
		internal AreaSetupVM(INode node, IAutoTuner autoTuner, DriveStatusVM driveStatus)
		{
			m_autoTuner = autoTuner;

			m_driveStatusVM = driveStatus;
			m_driveStatusVM.PropertyChanged += DriveStatusViewModel_PropertyChanged;

			// Grab parameters we need to monitor
			if (!node.TryGetParam(PositionMeas, out IParameter<int> posnMeasParam) ||
				!node.TryGetParam(RmsLimit, out IParameter<double> rmsLimit) ||
				!node.TryGetParam(MotorOhms, out IParameter<double> motorOhms) ||
				!node.TryGetParam(BusVoltageMeas, out IParameter<double> busAtEnable) ||
				!node.TryGetParam(StepResolution, out IParameter<int> stepResActiveParam) ||
				!node.TryGetParam(VoltsQCmd, out IParameter<double> voltCmd) ||
				!node.TryGetParam(VelocityMeas, out IParameter<double> velMeas) ||
				!node.TryGetField(RuntimeFlags, "Volts-Q Cmd Mode", out IParamField fldVoltQMode) ||
				!node.TryGetField(RuntimeFlags, "Volts-Q Cmd Mode When Positive", out IParamField fldVoltQModeStopWhenPos) ||
				!node.TryGetField(RuntimeFlags, "Volts-Q Cmd Mode When Negative", out IParamField fldVoltQModeStopWhenNeg) ||
				!node.TryGetParam(EncoderResolution, out IParameter<int> encDensity))
			{
				throw new InvalidOperationException("Error initializing AutoTune - AreaSetupVM: Node Parameter or Field missing.");
			}

			m_posnMeasParam = posnMeasParam;
			m_rmsLimit = rmsLimit;
			m_motorOhms = motorOhms;
			m_busAtEnable = busAtEnable;
			m_stepResActiveParam = stepResActiveParam;
			m_voltCmd = voltCmd;
			m_velMeas = velMeas;
			m_fldVoltQMode = fldVoltQMode;
			m_fldVoltQModeStopWhenPos = fldVoltQModeStopWhenPos;
			m_fldVoltQModeStopWhenNeg = fldVoltQModeStopWhenNeg;
			m_encDensity = encDensity;

			// Starts with an empty stroke range at the present position, so Revolutions is zero
			// before StartAreaSetup runs.
			m_autoTuner.Inputs.StrokeMin = m_posnMeasParam.Value;
			m_autoTuner.Inputs.StrokeMax = m_posnMeasParam.Value;

			m_jogTimer = new Stopwatch();

			// Set the max speed to 50 RPM (we don't want to jog too fast)
			MaxSpeed = 50;

			// Create member commands
			EnableMotor = new RelayCommandWrapper(() =>
			{
				// Runs the ClearAlerts node command and blocks the calling thread until it
				// finishes.
				var alertsClearCmd = new NodeCommand(node, Model.Nodes.Commands.CommandKey.AlertsClear);
				alertsClearCmd.Execute(this);
				alertsClearCmd.WaitForExecution();
				alertsClearCmd.Dispose();

				// In powered mode the command and its base start at zero; Reset also stops the
				// timer, which ends any running jog loop at its next check.
				if (AreaSetupStyle == AreaSetupType.Powered)
				{
					lock (m_lock)
					{
						m_voltCmd.ValueSetRequest(0);	// Put 0 in the torque command
						m_voltCmdBase = 0;
						m_jogTimer.Reset();
					}
				}
			});

			DisableMotor = new RelayCommandWrapper(() =>
			{
				// Runs the ClearFaultsDisableEnable node command and waits for it.
				var motorDisableCmd = new NodeCommand(node, Model.Nodes.Commands.CommandKey.EnableRequestClear);
				motorDisableCmd.Execute(this);
				motorDisableCmd.WaitForExecution();
				motorDisableCmd.Dispose();

				if (AreaSetupStyle == AreaSetupType.Powered)
				{
					lock (m_lock)
					{
						// Clears Volts-Q command mode and both stop-when fields; while the mode
						// field reads 0 the jog loop sends no ramp.
						m_fldVoltQMode.ValueSetRequest(0);
						m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
						m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
					}
				}
			});

			// Starts a positive jog, allowed only while the drive is enabled; a negative command
			// left over is zeroed before PrepareForJog captures the base.
			CounterClockwiseJog = new RelayCommandWrapper(() =>
				{
					lock (m_lock)
					{
						m_jogPositive = true;
						m_jogNegative = false;

						if (m_voltCmd.Value < 0)
						{
							m_voltCmd.ValueSetRequest(0);
						}

						// Set up for Jog maneuver
						PrepareForJog();
					}
				},
				() => MotorEnabled);

			// Mirror of CounterClockwiseJog for the negative direction; a positive command left
			// over is zeroed first.
			ClockwiseJog = new RelayCommandWrapper(() =>
				{
					lock (m_lock)
					{
						m_jogPositive = false;
						m_jogNegative = true;

						if (m_voltCmd.Value > 0)
						{
							m_voltCmd.ValueSetRequest(0);
						}

						// Set up for Jog maneuver
						PrepareForJog();
					}
				},
				() => MotorEnabled);

			// Brakes an active jog: the direction flag is set opposite to the measured velocity
			// and the matching stop-when field is armed, so the loop ramps the command against the
			// motion. At exactly zero velocity the flags stay as they were. A loop that is already
			// running picks up the new flags on its next pass.
			JogStop = new RelayCommandWrapper(() =>
				{
					lock (m_lock)
					{
						if (m_velMeas.Value > 0)
						{
							m_jogNegative = true;
							m_jogPositive = false;
							m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
							m_fldVoltQModeStopWhenNeg.ValueSetRequest(1);
						}
						else if (m_velMeas.Value < 0)
						{
							m_jogPositive = true;
							m_jogNegative = false;
							m_fldVoltQModeStopWhenPos.ValueSetRequest(1);
							m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
						}

						m_fldVoltQMode.ValueSetRequest(1);
						m_voltCmdBase = m_voltCmd.Value;
						m_jogStop = true;

						PoweredJog();
					}
				},
				() => MotorEnabled);
		}

		#region Public Members

		/// <summary>
		/// Selects manual or powered setup; only Powered makes EnableMotor and DisableMotor also
		/// reset the powered-jog outputs.
		/// </summary>
		public AreaSetupType AreaSetupStyle
		{
			get => m_areaSetupStyle;
			set => SetProperty(ref m_areaSetupStyle, value);
		}

		#endregion

		#region Commands

		public IRelayCommand EnableMotor { get; }

		public IRelayCommand DisableMotor { get; }

		/// <summary>
		/// Can-execute condition for the jog and stop commands; re-evaluated when DriveStatusVM
		/// reports a DriveState change.
		/// </summary>
		private bool MotorEnabled => m_driveStatusVM.DriveState == DriveStates.Enabled;

		public IRelayCommand ClockwiseJog { get; }

		public IRelayCommand CounterClockwiseJog { get; }

		public IRelayCommand JogStop { get; }

		/// <summary>
		/// Clears any pending stop, disarms both stop-when fields, switches the drive to Volts-Q
		/// command mode and records the present command as the ramp base, then starts or restarts
		/// the loop.
		/// </summary>
		private void PrepareForJog()
		{
			lock (m_lock)
			{
				m_jogStop = false;
				m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
				m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
				m_fldVoltQMode.ValueSetRequest(1);
				m_voltCmdBase = m_voltCmd.Value;
				PoweredJog();
			}
		}

		#endregion

		/// <summary>
		/// Maximum jog speed in RPM
		/// </summary>
		public int MaxSpeed
		{
			get => (int)Math.Round(m_jogMaxVel / m_encDensity.Value * 60);
			// value * m_encDensity.Value / 60.0 is computed in floating point before it is stored, so
			// 50 RPM with a density of 4000 stores about 3333.33; the getter reverses the conversion
			// and rounds to int.
			set => SetProperty(ref m_jogMaxVel, value * m_encDensity.Value / 60.0,
				nameof(MaxSpeed));
		}

		#region Area Setup

		/// <summary>
		/// Resets progress to zero and red, sets the stroke range to the current position,
		/// subscribes to position changes and runs the handler once so bound views see the starting
		/// state, clears the jog flags, then runs DisableMotor.
		/// </summary>
		internal void StartAreaSetup()
		{
			AreaSetupComplete = false;
			AreaSetupProgress = 0;
			AreaProgressColor = ProgressBarColor.Red;

			m_autoTuner.Inputs.StrokeMin = m_posnMeasParam.Value;
			m_autoTuner.Inputs.StrokeMax = m_posnMeasParam.Value;
			m_posnMeasParam.ValueChanged.AddHandler(AreaSetupProgress_PropertyChanged);
			AreaSetupProgress_PropertyChanged(this, EventArgs.Empty);

			m_jogPositive = false;
			m_jogNegative = false;
			m_jogStop = false;

			DisableMotor.Execute(this);
		}
		/// <summary>
		/// Ends any jog loop, zeroes the voltage command and the three Volts-Q fields and detaches
		/// the position handler, so later position changes no longer widen the stroke range.
		/// </summary>
		internal void StopAreaSetup()
		{
			lock (m_lock)
			{
				m_jogTimer.Stop();
				m_voltCmd.ValueSetRequest(0);
				m_fldVoltQMode.ValueSetRequest(0);
				m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
				m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
			}
			m_posnMeasParam.ValueChanged.RemoveHandler(AreaSetupProgress_PropertyChanged);
		}

		#endregion

		#region Progress Calculations

		/// <summary>
		/// Widens StrokeMin and StrokeMax to include the new position, so the range only grows.
		/// Completion needs a span above one eighth of CfgStepsPerRev counts (integer division):
		/// with 6400 steps that is more than 800 counts.
		/// </summary>
		private void AreaSetupProgress_PropertyChanged(object sender, EventArgs e)
		{
			m_autoTuner.Inputs.StrokeMin = Math.Min(m_autoTuner.Inputs.StrokeMin, m_posnMeasParam.Value);
			m_autoTuner.Inputs.StrokeMax = Math.Max(m_autoTuner.Inputs.StrokeMax, m_posnMeasParam.Value);

			var deltaCnt = m_autoTuner.Inputs.StrokeMax - m_autoTuner.Inputs.StrokeMin;
			AreaSetupComplete = Math.Abs(deltaCnt) > (m_stepResActiveParam.Value / 8);

			// With a zero step count, progress and colour keep their previous values, though
			// notifications are still raised below.
			if (m_stepResActiveParam.Value * 4 != 0)
			{
				if (deltaCnt > 0)
				{
					// max possible is measured using the max speed in rpm and the estimated cnts per second
					var maxPossible = (m_stepResActiveParam.Value * 50.0 * 360) / m_stepResActiveParam.Value;

					// current contains the travel between stroke max and min in degrees
					var current = (deltaCnt * 360.0) / m_stepResActiveParam.Value;

					// apply the smallest/fastest scale (x/(100+x)^0.8)
					var minScale = maxPossible / Math.Pow(100 + maxPossible, 0.8);
					// x/(100+x)^0.8 grows ever more slowly: one revolution gives 360/460^0.8 ≈
					// 2.67 against about 7.07 for 18000 degrees, so progress ≈ 38%, capped at
					// 100%.
					var factor = Math.Min((current / Math.Pow(100 + current, 0.8)) / minScale, 1);

					AreaSetupProgress = factor * 100;
				}
				else
				{
					AreaSetupProgress = 0;
				}

				// finally setup color based on delta counts with thresholds
				if (deltaCnt > m_stepResActiveParam.Value * 4)
				{
					AreaProgressColor = ProgressBarColor.Green;
				}
				else if (deltaCnt > m_stepResActiveParam.Value / 8)
				{
					AreaProgressColor = ProgressBarColor.Yellow;
				}
				else
				{
					AreaProgressColor = ProgressBarColor.Red;
				}
			}

			// The three properties are plain auto-properties, so their change notifications come
			// only from here.
			OnPropertyChanged(nameof(AreaSetupComplete));
			OnPropertyChanged(nameof(AreaSetupProgress));
			OnPropertyChanged(nameof(AreaProgressColor));
		}

		#endregion

		#region Powered Jogging

		/// <summary>
		/// Command the motor to jog at a specific speed for powered travel beyond mechanical limits.
		/// Callers hold m_lock, so a loop that is ending can't clear m_jogLoopRunning between the
		/// check and the restart.
		/// </summary>
		private void PoweredJog()
		{
			//Start the timer if is not already running, other enter and collect time in case of captured stop
			if (m_jogLoopRunning)
			{
				// A running loop keeps its task; restarting the timer only resets the elapsed
				// time, so the ramp begins again from the newly captured base.
				m_jogTimer.Restart();
			}
			else
			{
				// The timer starts before the task, so the loop's IsRunning check passes on its
				// first pass.
				m_jogLoopRunning = true;
				m_jogTimer.Restart();

				//Start up a new task to do the voltage command
				Task jogTask = Task.Run(() =>
				{
					// Each pass takes m_lock, acts only while the Volts-Q mode field reads 1, then
					// sleeps 10 ms outside the lock so the UI commands can get in.
					while (true)
					{
						lock (m_lock)
						{
							if (!m_jogTimer.IsRunning)
							{
								m_jogLoopRunning = false;
								break;
							}

							// The ramp is clamped to peakLimit = min(100, 1.5 × m_rmsLimit ×
							// m_motorOhms ÷ m_busAtEnable × 100); values 2, 3 and 24 give 37.5.
							if (m_fldVoltQMode.Value == 1)
							{
								//Do calculations for peak torque based on RMS and motor resistance
								var peakLimit = Math.Min(100, ((1.5 * m_rmsLimit.Value) * m_motorOhms.Value) / m_busAtEnable.Value * 100);

								// The voltage command ramps linearly with elapsed time
								// and is limited by the calculated peak voltage.

								if (m_jogPositive)
								{
									// Stopping from negative motion: the command ramps upward at
									// 100 per second from the base until velocity reaches zero or
									// above; then mode, command and stop fields are cleared and
									// stopping the timer ends the loop.
									if (m_jogStop)
									{
										if (m_velMeas.Value >= 0)
										{
											m_jogStop = false;
											m_jogPositive = false;
											m_jogNegative = false;
											m_fldVoltQMode.ValueSetRequest(0);
											m_voltCmd.ValueSetRequest(0);
											m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
											m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);

											m_jogTimer.Stop();
										}
										else
										{
											m_voltCmd.ValueSetRequest(Math.Min(
												peakLimit,
												m_voltCmdBase + (m_jogTimer.ElapsedMilliseconds / 1000.0 * 100)));
										}
									}
									else
									{
										// A normal positive jog ramps at 10 per second from the
										// base and ends when velocity exceeds m_jogMaxVel or the
										// ramp passes peakLimit, leaving the last command in
										// place. Base 0 and peakLimit 37.5 reach the limit after
										// 3.75 s.
										if (m_velMeas.Value > m_jogMaxVel)
										{
											m_jogPositive = false;
											m_jogTimer.Stop();
										}
										else
										{
											var voltcmdTemp = m_voltCmdBase + (m_jogTimer.ElapsedMilliseconds / 1000.0 * (100 / 10.0));

											m_voltCmd.ValueSetRequest(Math.Min(peakLimit, voltcmdTemp));

											if (peakLimit < voltcmdTemp)
											{
												m_jogPositive = false;
												m_jogTimer.Stop();
											}
										}
									}
								}
								else if (m_jogNegative)
								{
									// Negative mirror: stopping positive motion ramps the command
									// downward at 100 per second until velocity is zero or below.
									if (m_jogStop)
									{
										if (m_velMeas.Value <= 0)
										{
											m_jogStop = false;
											m_jogNegative = false;
											m_jogPositive = false;
											m_fldVoltQMode.ValueSetRequest(0);
											m_voltCmd.ValueSetRequest(0);
											m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
											m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);

											m_jogTimer.Stop();
										}
										else
										{
											m_voltCmd.ValueSetRequest(Math.Max(-peakLimit, m_voltCmdBase - (m_jogTimer.ElapsedMilliseconds / 1000.0 * 100)));
										}
									}
									else
									{
										// A normal negative jog ramps down at 10 per second,
										// bounded by -peakLimit, and ends on overspeed in the
										// negative direction or when the ramp passes the bound.
										if (m_velMeas.Value < -m_jogMaxVel)
										{
											m_jogNegative = false;
											m_jogTimer.Stop();
										}
										else
										{
											var voltcmdTemp = m_voltCmdBase - (m_jogTimer.ElapsedMilliseconds / 1000.0 * (100 / 10.0));

											m_voltCmd.ValueSetRequest(Math.Max(-peakLimit, voltcmdTemp));

											if (-peakLimit > voltcmdTemp)
											{
												m_jogNegative = false;
												m_jogTimer.Stop();
											}
										}
									}
								}
								else
								{
									// With no direction flag set in command mode, everything is
									// cleared and the loop ends.
									m_jogStop = false;
									m_fldVoltQMode.ValueSetRequest(0);
									m_voltCmd.ValueSetRequest(0);
									m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
									m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
									m_jogTimer.Stop();
								}
							}
							else
							{
								// Outside command mode only a pending stop is handled; otherwise
								// the loop keeps polling until something stops the timer.
								if (m_jogStop)
								{
									m_jogStop = false;
									m_jogNegative = false;
									m_jogPositive = false;
									m_voltCmd.ValueSetRequest(0);
									m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
									m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
									m_jogTimer.Stop();
								}
							}
						}

						Thread.Sleep(10);
					}
				}); //End Task Run
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Re-raises CanExecuteChanged for the jog and stop commands whenever DriveState changes,
		/// since their availability depends on MotorEnabled.
		/// </summary>
		private void DriveStatusViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(DriveStatusVM.DriveState), StringComparison.OrdinalIgnoreCase))
			{
				JogStop.NotifyCanExecuteChanged();
				ClockwiseJog.NotifyCanExecuteChanged();
				CounterClockwiseJog.NotifyCanExecuteChanged();
			}
		}

		#endregion

		#region Public Properties

		public bool AreaSetupComplete { get; private set; }

		public double AreaSetupProgress { get; set; }

		public ProgressBarColor AreaProgressColor { get; set; }

		/// <summary>
		/// Span of the stroke range in revolutions of CfgStepsPerRev; it raises no change
		/// notification of its own.
		/// </summary>
		public double Revolutions => (double)(m_autoTuner.Inputs.StrokeMax - m_autoTuner.Inputs.StrokeMin) / m_stepResActiveParam.Value;

		#endregion


		#region Disposal

		private bool m_disposed;

		/// <summary>
		/// The drive-status subscription is released and any jog loop is ended here; StopAreaSetup
		/// releases the position handler.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_driveStatusVM.PropertyChanged -= DriveStatusViewModel_PropertyChanged;
					lock (m_lock)
					{
						m_jogTimer.Stop();
					}
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

	}
}
