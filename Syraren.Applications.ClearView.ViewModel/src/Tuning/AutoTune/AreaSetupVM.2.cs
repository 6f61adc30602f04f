/*
 * Runs the area-setup step of auto-tuning. While setup runs it tracks the smallest and largest
 * measured position as the tuner's stroke, and turns that stroke into a progress value, a colour
 * and a completion flag. It also lets the user jog the motor by ramping a commanded voltage. The
 * jog commands, JogStop, EnableMotor, DisableMotor and StopAreaSetup change shared flags and drive
 * parameters under m_lock. PoweredJog starts a background loop that reads those flags every 10 ms
 * and writes the voltage until m_jogTimer is stopped. Progress is recomputed between
 * StartAreaSetup, which subscribes to position changes, and StopAreaSetup, which unsubscribes and
 * zeroes the voltage command.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
	public class AreaSetupVM : ObservableObject
	{
		/// <summary>
		/// EnableMotor and DisableMotor touch the voltage and mode fields only when this is
		/// Powered.
		/// </summary>
		private AreaSetupType m_areaSetupStyle;
		private readonly IParameter<int> m_posnMeasParam;
		private readonly IAutoTuner m_autoTuner;

		private readonly IParameter<double> m_rmsLimit;
		private readonly IParameter<double> m_motorOhms;
		private readonly IParameter<double> m_busAtEnable;
		private readonly IParameter<int> m_stepResActiveParam;
		/// <summary>
		/// The jog loop ramps the voltage only while this op-mode field reads 1; the stop paths
		/// write it back to 0.
		/// </summary>
		private readonly IParamField m_fldVoltQMode;
		private readonly IParameter<double> m_voltCmd;
		private readonly IParameter<double> m_velMeas;
		/// <summary>
		/// JogStop sets the When Negative field to 1 while the motor moves positive and the When
		/// Positive field to 1 while it moves negative; the jog end paths clear both.
		/// </summary>
		private readonly IParamField m_fldVoltQModeStopWhenPos;
		private readonly IParamField m_fldVoltQModeStopWhenNeg;
		private readonly IParameter<int> m_encDensity;
		private readonly IParameter<double> m_eStopDec;
		private readonly IParameter<double> m_jogVelLim;
		private readonly IParameter<double> m_jogAccLim;
		/// <summary>
		/// Guards the jog flags, m_voltCmdBase, the timer and the parameter writes shared by the UI
		/// commands and the background loop. C# locks are re-entrant, so PrepareForJog and
		/// PoweredJog can lock again while a command already holds the lock.
		/// </summary>
		private readonly object m_lock = new object();

		/// <summary>
		/// The positive and negative flags choose the ramp direction in the loop. m_jogStop
		/// switches the loop from ramping away at 10 per second to braking at 100 per second until
		/// velocity crosses zero.
		/// </summary>
		private bool m_jogPositive;
		private bool m_jogStop;
		private bool m_jogNegative;
		/// <summary>
		/// Compared with measured velocity in the loop; going past it ends the current jog ramp. It
		/// is set through MaxSpeed.
		/// </summary>
		private double m_jogMaxVel;
		/// <summary>
		/// The voltage command read when a jog or stop begins; the loop adds or subtracts the
		/// elapsed-time ramp from it.
		/// </summary>
		private double m_voltCmdBase;
		/// <summary>
		/// Its elapsed time drives the ramp, and stopping it is how each path ends the background
		/// loop.
		/// </summary>
		private readonly Stopwatch m_jogTimer;
		/// <summary>
		/// Set while a background loop exists, so PoweredJog does not start a second one.
		/// </summary>
		private bool m_jogLoopRunning;
		private readonly DriveStatusVM m_driveStatusVM;

		internal AreaSetupVM(INode node, IAutoTuner autoTuner, DriveStatusVM driveStatus)
		{
			m_autoTuner = autoTuner;
			m_driveStatusVM = driveStatus;
			m_driveStatusVM.PropertyChanged += DriveStatusViewModel_PropertyChanged;

			IParameter<int> posnMeasParam;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kInternalPositionMeasured, out posnMeasParam);

			IParameter<double> rmsLimit;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kLimitRmsCurrentProtect, out rmsLimit);

			IParameter<double> motorOhms;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kMotorTerminalResistanceOhms, out motorOhms);

			IParameter<double> bus;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kInternalBusVoltageAtEnable, out bus);

			IParameter<int> stepRateActiveParam;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kFeedbackProcessingMicrostepResolutionActive,
				out stepRateActiveParam);

			IParameter<double> voltCmd;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kInternalVoltageCommanded, out voltCmd);

			IParameter<double> velMeas;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kInternalVelocityMeasured, out velMeas);

			IParamField fldVoltQMode;
			node.TryGetField(sFndCLIWrapper.ParameterKeys.kOpModeControl, "Volts-Q Cmd Mode", out fldVoltQMode);

			IParamField fldVoltQQModeStopWhenPos;
			node.TryGetField(sFndCLIWrapper.ParameterKeys.kOpModeControl, "Volts-Q Cmd Mode When Positive", out fldVoltQQModeStopWhenPos);
			IParamField fldVoltQQModeStopWhenNeg;
			node.TryGetField(sFndCLIWrapper.ParameterKeys.kOpModeControl, "Volts-Q Cmd Mode When Negative", out fldVoltQQModeStopWhenNeg);

			IParameter<int> encDensity;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kMotionFeedbackPositionEncoderCounts, out encDensity);

			IParameter<double> eStopDec;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kLimitDecelerationProtect, out eStopDec);

			IParameter<double> jogVelLim;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kLimitVelocityPositionMode, out jogVelLim);

			IParameter<double> jogAccLim;
			node.TryGetParam(sFndCLIWrapper.ParameterKeys.kLimitAccelerationPositionMode, out jogAccLim);

			// If any lookup left its variable null, construction throws, so every parameter field
			// is non-null afterward.
			if (posnMeasParam == null || rmsLimit == null || motorOhms == null || bus == null ||
				stepRateActiveParam == null || voltCmd == null || velMeas == null || fldVoltQMode == null ||
				fldVoltQQModeStopWhenPos == null || fldVoltQQModeStopWhenNeg == null || encDensity == null ||
				eStopDec == null ||
				jogVelLim == null || jogAccLim == null)
				throw new Exception();

			m_posnMeasParam = posnMeasParam;
			m_rmsLimit = rmsLimit;
			m_motorOhms = motorOhms;
			m_busAtEnable = bus;
			m_stepResActiveParam = stepRateActiveParam;
			m_voltCmd = voltCmd;
			m_velMeas = velMeas;
			m_fldVoltQMode = fldVoltQMode;
			m_fldVoltQModeStopWhenPos = fldVoltQQModeStopWhenPos;
			m_fldVoltQModeStopWhenNeg = fldVoltQQModeStopWhenNeg;
			m_encDensity = encDensity;
			m_eStopDec = eStopDec;
			m_jogVelLim = jogVelLim;
			m_jogAccLim = jogAccLim;

			//Intial condition for stroke is zero
			m_autoTuner.Inputs.StrokeMin = m_posnMeasParam.Value;
			m_autoTuner.Inputs.StrokeMax = m_posnMeasParam.Value;

			m_jogTimer = new Stopwatch();

			// Set after m_encDensity is assigned because the MaxSpeed setter multiplies by the
			// encoder density. With a density of 4000, this stores 50 × 4000 / 60 ≈ 3333.3 in
			// m_jogMaxVel.
			MaxSpeed = 50;

			EnableMotor = new RelayCommand(() =>
							{
								var action = new NodeCommand(EventCollection.Instance, node, CommandKeysEnum.EnableDrive);
								action.Execute(this);
								// Blocks the calling thread for up to the 10000 wait limit before
								// the voltage reset below runs.
								action.WaitForExecution(10000);
								action.Dispose();

								if (AreaSetupStyle == AreaSetupType.Powered)
								{
									lock (m_lock)
									{
										m_voltCmd.ValueSetRequest(0);
										m_voltCmdBase = 0;
										// Reset also stops the timer, so a jog loop that is still
										// running exits on its next pass.
										m_jogTimer.Reset();
									}
								}
							});
			DisableMotor = new RelayCommand(() =>
							{
								var action = new NodeCommand(EventCollection.Instance, node, CommandKeysEnum.DisableDrive);
								action.Execute(this);
								action.WaitForExecution(10000);
								action.Dispose();

								if (AreaSetupStyle == AreaSetupType.Powered)
								{
									lock (m_lock)
									{
										// With the Volts-Q mode field at 0, the loop writes no
										// ramp until a jog command sets it to 1 again.
										m_fldVoltQMode.ValueSetRequest(0);
										m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
										m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
									}
								}
							});



			CounterClockwiseJog = new RelayCommand(() =>
						   {
							   lock (m_lock)
							   {
								   m_jogPositive = true;
								   m_jogNegative = false;

								   // A leftover negative command is zeroed before PrepareForJog
								   // takes the current command as the ramp base.
								   if (m_voltCmd.Value < 0)
								   {
									   m_voltCmd.ValueSetRequest(0);
								   }

								   PrepareForJog();
							   }
						   }, () => MotorEnabled);

			ClockwiseJog = new RelayCommand(() =>
						   {
							   lock (m_lock)
							   {
								   m_jogPositive = false;
								   m_jogNegative = true;

								   if (m_voltCmd.Value > 0)
								   {
									   m_voltCmd.ValueSetRequest(0);
								   }

								   PrepareForJog();
							   }
						   }, () => MotorEnabled);

			JogStop = new RelayCommand(() =>
									   {
										   lock (m_lock)
										   {
											   // Braking targets the direction opposite to motion:
											   // moving positive sets the negative flag, so the
											   // loop ramps the voltage down at 100 per second
											   // until velocity is 0 or below. At exactly zero
											   // velocity neither branch runs, and the existing
											   // direction flags decide what the loop does.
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
											   // The brake ramp starts from the voltage currently
											   // commanded.
											   m_voltCmdBase = m_voltCmd.Value;
											   m_jogStop = true;
											   PoweredJog();
										   }
									   }, () => MotorEnabled);
		}

		#region bindable properties

		public AreaSetupType AreaSetupStyle
		{
			get { return m_areaSetupStyle; }
			set { SetProperty(ref m_areaSetupStyle, value); }
		}

		/// <summary>
		/// Each run starts with the stroke collapsed to the current position, so the stroke counts
		/// only travel made during this setup.
		/// </summary>
		internal void StartAreaSetup()
		{
			AreaSetupComplete = false;
			AreaSetupProgress = 0;
			AreaProgressColor = ProgressBarColor.Red;
			//Intial condition for stroke is zero
			m_autoTuner.Inputs.StrokeMin = m_posnMeasParam.Value;
			m_autoTuner.Inputs.StrokeMax = m_posnMeasParam.Value;


			m_posnMeasParam.ValueChanged.AddHandler(AreaSetupProgress_PropertyChanged);
			// Called once directly so the bar reflects the current position before any change
			// arrives.
			AreaSetupProgress_PropertyChanged(this, EventArgs.Empty); //Updates Progress bar with the current position

			m_jogPositive = false;
			m_jogNegative = false;
			m_jogStop = false; //Reset stop state
			// Sets the jog limits for this setup: the velocity limit is twice the encoder density
			// and the acceleration limit equals the protective deceleration. For example, a
			// density of 4000 gives 8000.
			m_jogVelLim.ValueSetRequest(m_encDensity.Value * 2);
			m_jogAccLim.ValueSetRequest(m_eStopDec.Value);
			// Setup starts with the drive disabled; in Powered style this also clears the three
			// mode fields.
			DisableMotor.Execute(this);
		}

		internal void StopAreaSetup()
		{
			lock (m_lock)
			{
				// Stopping the timer makes the background loop exit on its next pass.
				m_jogTimer.Stop();
				m_jogPositive = false;
				m_jogNegative = false;
				m_jogStop = false;
				m_voltCmd.ValueSetRequest(0);
				m_fldVoltQMode.ValueSetRequest(0);
				m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
				m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
			}
			m_posnMeasParam.ValueChanged.RemoveHandler(AreaSetupProgress_PropertyChanged);
		}

		/// <summary>
		/// Widens the stroke range to include the latest position, then recomputes completion,
		/// progress and colour. Those are plain auto-properties, so their change notifications are
		/// raised by hand at the end.
		/// </summary>
		private void AreaSetupProgress_PropertyChanged(object sender, EventArgs e)
		{
			m_autoTuner.Inputs.StrokeMin = Math.Min(m_autoTuner.Inputs.StrokeMin, m_posnMeasParam.Value);
			m_autoTuner.Inputs.StrokeMax = Math.Max(m_autoTuner.Inputs.StrokeMax, m_posnMeasParam.Value);

			var stroke = m_autoTuner.Inputs.StrokeMax - m_autoTuner.Inputs.StrokeMin;

			// Uses integer division: with a resolution of 6400, completion needs more than 800
			// counts of stroke, an eighth of what Revolutions counts as one.
			AreaSetupComplete = Math.Abs(stroke) > (m_stepResActiveParam.Value / 8);

			// Skips the bar and colour update when the resolution is zero, since the progress
			// terms below divide by it.
			if ((m_stepResActiveParam.Value * 4) != 0)
			{
				if (stroke > 0)
				{
					// The resolution cancels, so progression comes out as 18000, that is 50 × 360.
					// distTraveled converts the stroke to the same degree scale.
					var progression = m_stepResActiveParam.Value * 50d * 360d / (m_stepResActiveParam.Value);
					var distTraveled = (stroke) * 360d / m_stepResActiveParam.Value;

					// Both terms use x / (100 + x)^0.8 and the result is capped at 1, so the bar
					// reaches 100 at 18000. One revolution (360) gives 360 / 460^0.8 ≈ 2.67
					// against a normalizer of about 7.07, roughly 38 percent.
					var normalizer = progression / Math.Pow(100 + progression, 0.8d);
					var normalResult = Math.Min((distTraveled / Math.Pow(100 + distTraveled, 0.8d)) / normalizer, 1) * 100;
					AreaSetupProgress = normalResult;
				}
				else
				{
					AreaSetupProgress = 0;
				}

				// Green beyond four resolutions of stroke, yellow beyond an eighth, red otherwise,
				// using the same integer division as the completion test.
				if (stroke > (m_stepResActiveParam.Value * 4))
				{
					AreaProgressColor = ProgressBarColor.Green;
				}
				else if (stroke > (m_stepResActiveParam.Value / 8))
				{
					AreaProgressColor = ProgressBarColor.Yellow;
				}
				else
				{
					AreaProgressColor = ProgressBarColor.Red;
				}
			}

			OnPropertyChanged("AreaSetupComplete");
			OnPropertyChanged("AreaSetupProgress");
			OnPropertyChanged("AreaProgressColor");
		}

		/// <summary>
		/// When a loop is already running, this only restarts the ramp timer. Otherwise it starts
		/// one background loop. The check and set of m_jogLoopRunning happen under the lock, so two
		/// callers cannot both start a loop.
		/// </summary>
		private void PoweredJog()
		{
			lock (m_lock)
			{
				if (m_jogLoopRunning)
				{
					m_jogTimer.Restart();
					return;
				}

				m_jogLoopRunning = true;
				m_jogTimer.Restart();
			}
			Task.Run(() =>
				{
					while (true)
					{
						lock (m_lock)
						{
							if (!m_jogTimer.IsRunning)
							{
								m_jogLoopRunning = false;
								break;
							}

							if (m_fldVoltQMode.Value == 1)
							{
								// Caps the command at the smaller of 100 and 1.5 × RMS current
								// limit × motor resistance ÷ bus voltage × 100. For example, 2, 1
								// and 75 give 4.
								var ruleLimit = Math.Min(100.0f, (1.5f * m_rmsLimit.Value * m_motorOhms.Value) /
									m_busAtEnable.Value * 100);

								if (m_jogPositive)
								{
									if (m_jogStop)
									{
										// Braking ends once velocity is no longer negative: flags,
										// mode fields and voltage are cleared and the timer stops.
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
											// Ramps up from the base at 100 per second of elapsed
											// time, capped at ruleLimit.
											m_voltCmd.ValueSetRequest(Math.Min(ruleLimit, m_voltCmdBase + (m_jogTimer.ElapsedMilliseconds / 1000.0 * 100.0)));
										}
									}
									else if (m_velMeas.Value > m_jogMaxVel) //If a max velocity is supplied, and our measured velocity is greater than it, turn off
									{
										// Going past the max speed ends the ramp and the loop, but
										// the last voltage command stays in place.
										m_jogPositive = false;
										m_jogTimer.Stop();
									}
									else
									{
										// Ramps at 10 per second. Once the uncapped value passes
										// ruleLimit, the command is held at the limit and the
										// timer stops, ending the loop. From a base of 0 with a
										// limit of 4, that happens after about 0.4 s.
										var desiredCmd = (m_voltCmdBase + (m_jogTimer.ElapsedMilliseconds / 1000.0 * 10.0));
										m_voltCmd.ValueSetRequest(Math.Min(ruleLimit, desiredCmd));
										if (ruleLimit < desiredCmd)
										{
											m_jogPositive = false;
											m_jogTimer.Stop();
										}
									}
								}
								else if (m_jogNegative)
								{
									// Mirrors the positive branch with signs reversed: braking
									// ends once velocity is 0 or above, and the limits become
									// -ruleLimit and -m_jogMaxVel.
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
											m_voltCmd.ValueSetRequest(Math.Max(-ruleLimit, m_voltCmdBase - (m_jogTimer.ElapsedMilliseconds / 1000.0 * 100.0)));
										}
									}
									else if (m_velMeas.Value < -m_jogMaxVel) //If a max velocity is supplied, and our measured velocity is greater than it, turn off
									{
										m_jogNegative = false;
										m_jogTimer.Stop();
									}
									else
									{
										var desiredCmd = (m_voltCmdBase - (m_jogTimer.ElapsedMilliseconds / 1000.0 * 10.0));
										m_voltCmd.ValueSetRequest(Math.Max(-ruleLimit, desiredCmd));
										if (-ruleLimit > desiredCmd)
										{
											m_jogNegative = false;
											m_jogTimer.Stop();
										}
									}
								}
								else
								{
									// The mode field is set but no direction is selected, so
									// everything is cleared and the loop ends.
									m_jogStop = false;
									m_fldVoltQMode.ValueSetRequest(0);
									m_voltCmd.ValueSetRequest(0);
									m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
									m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
									m_jogTimer.Stop();
								}
							}
							else if (m_jogStop)
							{
								// A stop was requested while the mode field is not 1, so the
								// voltage and stop fields are cleared and the loop ends.
								m_jogStop = false;
								m_jogNegative = false;
								m_jogPositive = false;
								m_voltCmd.ValueSetRequest(0);
								m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
								m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
								m_jogTimer.Stop();
							}
						}

						// Waits 10 ms outside the lock, so the commands can take it between
						// passes.
						Task.Delay(10).Wait();
					}

				});
		}

		void DriveStatusViewModel_PropertyChanged(object sender,
													   System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only DriveState changes affect MotorEnabled, so only then are the jog commands'
			// CanExecute states re-queried.
			if (e.PropertyName.Equals("DriveState"))
			{
				JogStop.NotifyCanExecuteChanged();
				ClockwiseJog.NotifyCanExecuteChanged();
				CounterClockwiseJog.NotifyCanExecuteChanged();
			}
		}

		public IRelayCommand EnableMotor { get; }

		public IRelayCommand DisableMotor { get; }

		private bool MotorEnabled
		{
			get
			{
				return m_driveStatusVM.DriveState == DriveStates.ENABLED;
			}
		}

		public IRelayCommand ClockwiseJog { get; }

		public IRelayCommand CounterClockwiseJog { get; }

		public IRelayCommand JogStop { get; }

		/// <summary>
		/// The jog commands call this while they already hold m_lock.
		/// </summary>
		private void PrepareForJog()
		{
			//Prepare for movement - do not move just yet
			lock (m_lock)
			{
				m_jogStop = false;
				m_fldVoltQModeStopWhenPos.ValueSetRequest(0);
				m_fldVoltQModeStopWhenNeg.ValueSetRequest(0);
				m_fldVoltQMode.ValueSetRequest(1);
				m_voltCmdBase = m_voltCmd.Value;
			}
			PoweredJog();
		}

		public int MaxSpeed
		{
			// Divides by density and multiplies by 60, then rounds. For example, 3333.3 with a
			// density of 4000 reads back as 50.
			get { return (int)Math.Round((m_jogMaxVel / m_encDensity.Value)*60); }
			set { SetProperty(ref m_jogMaxVel, value*m_encDensity.Value/60.0); }
		}

		public bool AreaSetupComplete { get; private set; }

		public double AreaSetupProgress { get; set; }

		public ProgressBarColor AreaProgressColor { get; set; }

		public double Revolutions
		{
			// Casts to double so a fraction of the resolution survives the division.
			get { return (double)(m_autoTuner.Inputs.StrokeMax - m_autoTuner.Inputs.StrokeMin) / m_stepResActiveParam.Value; }
		}

		#endregion


		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			base.Dispose(disposing);
			if (!disposing)
				return;

			// Unsubscribing stops drive-status changes from reaching this instance after disposal;
			// the five commands are disposed after it.
			m_driveStatusVM.PropertyChanged -= DriveStatusViewModel_PropertyChanged;

			EnableMotor.Dispose();
			DisableMotor.Dispose();
			ClockwiseJog.Dispose();
			CounterClockwiseJog.Dispose();
			JogStop.Dispose();
		}
	}
}
