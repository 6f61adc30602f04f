/*
 * Tunes the ki, kiZero and knv gain parameters as one stage of an auto-tune state machine. The
 * constructor looks up every parameter handle it needs, and TransitionInto records the starting
 * gains. PerformActions is then called repeatedly and moves a private sub-state machine forward
 * one step per call. Step responses are run through AutoTuneUtilities, and gains are adjusted from
 * the overshoot counts and amplitudes reported in Inputs. The Inputs flags MinorStateComplete and
 * StepRespComplete are shared with those utilities and signal when a sub-stage or a step has
 * finished. TransitionOutOf restores kp, writes the derived knv, and turns fine tuning and
 * non-linear gains back on.
 */
using System;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Util;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
	/// <summary>
	/// Every gain change goes through ValueSetRequest, and later steps read the parameter's Value
	/// back to scale from it.
	/// </summary>
	internal class KiKnvTune : IAutoTuneState<Inputs, Outputs>
	{
		StateStatus m_status;
		/// <summary>
		/// Current sub-stage of PerformActions; Idle means no further work is done.
		/// </summary>
		private KiKnvTuneState m_kiknvState;

		private readonly IParamCollection m_paramCollection;
		private readonly AutoTuneUtilities m_autoTuneUtils;
		private readonly IAutoTuneLogger m_atLogger;

		private readonly IParameter<int> m_kp;
		private readonly IParameter<int> m_kpZero;
		private readonly IParamField m_fineTuneField;
		private readonly IParamField m_disableNonLinear;
		private readonly IParamField m_trackGainsFld;
		private readonly IParameter<uint> m_fineTunePosn;
		private readonly IParameter<int> m_ki;
		private readonly IParameter<int> m_kiZero;
		private readonly IParameter<int> m_knv;

		private int m_initKi;
		private int m_initKp;
		/// <summary>
		/// Stays 0 until the knv sub-stage finishes, then holds 1.3 times the tuned knv; the
		/// failure paths and TransitionOutOf write this value to knv.
		/// </summary>
		private int m_initKnv;

		/// <summary>
		/// Step sizes used by the ki and knv searches; KiKnvTuneSetup sets them to 0.20 and 0.25.
		/// </summary>
		private double m_kiIncrPct;
		private double m_knvIncrPct;

		/// <summary>
		/// Search flags shared by ReduceKiToOneOS and IncrTilNoOS; each helper resets them on its
		/// first call.
		/// </summary>
		private bool m_increasedVal;
		private bool m_finalAdjustment;

		/// <summary>
		/// Target first-overshoot amplitude for IncrTilNoOS, fixed on that helper's first call.
		/// </summary>
		private double m_osImproveThresh;
		/// <summary>
		/// m_exitCnt counts single-overshoot results; m_continueCnt counts contrary results seen
		/// after one, and two of these reset both counters.
		/// </summary>
		private int m_exitCnt;
		private int m_continueCnt;

		public KiKnvTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils, IAutoTuneLogger atLogger)
		{
			m_paramCollection = paramCollection;
			m_autoTuneUtils = autoTuneUtils;
			m_atLogger = atLogger;

			// kp and ki each accept either of two keys, trying the first key first; all the other
			// lookups must succeed. If any lookup fails, the constructor throws, so a constructed
			// instance has every handle set.
			if (
				m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)3, out IParameter<int> kp) ||
				m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)296, out kp)
			)
			{
				if (
					m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)295, out IParameter<int> kpZero) &&
					m_paramCollection.TryGetField((sFndCLIWrapper.ParameterKeys)168, "EnableFineTuning", out IParamField fineTuneField) &&
					m_paramCollection.TryGetField((sFndCLIWrapper.ParameterKeys)168, "DisableNonLinearGains", out IParamField disableNonLinear) &&
					m_paramCollection.TryGetField((sFndCLIWrapper.ParameterKeys)168, "TrackGains", out IParamField trackGainsFld) &&
					m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)352, out IParameter<uint> fineTunePosn)
				)
				{
					if (
						m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)2, out IParameter<int> ki) ||
						m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)298, out ki)
					)
					{
						if (
							m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)297, out IParameter<int> kiZero) &&
							m_paramCollection.TryGetParam((sFndCLIWrapper.ParameterKeys)10, out IParameter<int> knv)
						)
						{
							m_kp = kp;
							m_kpZero = kpZero;
							m_fineTuneField = fineTuneField;
							m_disableNonLinear = disableNonLinear;
							m_trackGainsFld = trackGainsFld;
							m_fineTunePosn = fineTunePosn;
							m_ki = ki;
							m_kiZero = kiZero;
							m_knv = knv;
							return;
						}
					}
				}
			}
			throw new Exception();
		}

		public AtMajorState AutoTuneState()
		{
			return AtMajorState.KiKnvTune;
		}

		public StateStatus Status()
		{
			return m_status;
		}
		public void TransitionInto(Inputs inputs, ref Outputs outputs)
		{
			// store current ki and kp gains before changing
			m_initKi = m_ki.Value;
			m_initKp = m_kp.Value;
			// The knv baseline starts at 0 rather than the live value, so an early failure writes
			// 0 to knv.
			m_initKnv = 0;

			inputs.ResonanceDetected = false;
			m_kiknvState = KiKnvTuneState.Setup;
			// Leaving this true makes the first helper call in each sub-stage run its reset
			// branch.
			inputs.MinorStateComplete = true;
			m_status = StateStatus.InProgress;
		}
		public void PerformActions(Inputs inputs, ref Outputs outputs)
		{
			try
			{
				// An alert ends the stage as failed after restoring ki and knv, without throwing.
				if (m_autoTuneUtils.AlertPresent())
				{
					// restore gains
					m_ki.ValueSetRequest(m_initKi);
					m_knv.ValueSetRequest(m_initKnv);
					m_status = StateStatus.Failed;
					return;
				}
				if (inputs.ResonanceDetected)
				{
					// Keeps stepping until any step in progress finishes before the gains are
					// zeroed. Because the state is set to Idle, the switch below then does
					// nothing.
					while (!inputs.StepRespComplete)
					{
						m_autoTuneUtils.PosnStep(false, false);
					}
					m_ki.ValueSetRequest(0);
					m_kiZero.ValueSetRequest(0);
					m_kp.ValueSetRequest(m_initKp);
					m_knv.ValueSetRequest(0);
					m_kiknvState = KiKnvTuneState.Idle;
					inputs.MinorState = "CLEANUP";
					m_status = StateStatus.Completed;
				}

				switch (m_kiknvState)
				{
					case KiKnvTuneState.Setup:
						KiKnvTuneSetup(inputs);
						inputs.MinorStateComplete = true;
						m_kiknvState = KiKnvTuneState.StepResp;
						inputs.MinorState = "KI ZERO STEP RESP";
						break;

					case KiKnvTuneState.StepResp:
						m_autoTuneUtils.TestPosnStep();
						if (inputs.MinorStateComplete)
						{
							// set ki to max(kp * 0.005, 5)  (to remove ringing)
							m_ki.ValueSetRequest((int)Math.Max(m_kp.Value *  0.005, 5));
							inputs.Os2Tare = Math.Max(inputs.Os2Ampl, 0);
							m_kiknvState = KiKnvTuneState.IncreaseKiZeroRing;
							inputs.MinorState = "INCR KI ZERO RING";

						}
						break;
					case KiKnvTuneState.IncreaseKiZeroRing:
						m_autoTuneUtils.IncreaseUntilRinging(inputs, m_ki, m_kiIncrPct, false);
						if (inputs.MinorStateComplete)
						{
							m_kiknvState = KiKnvTuneState.DecreaseKiZero1Overshoot;
							inputs.MinorState = "REDUCE KIZERO TO 1OS";
						}
						break;
					case KiKnvTuneState.DecreaseKiZero1Overshoot:
						ReduceKiToOneOS(inputs, m_ki, m_kiIncrPct);
						if (inputs.MinorStateComplete)
						{
							// Starting knv is 1000 scaled by the resolution adjustment, so an
							// adjustment of 1.25 gives 1250.
							m_knv.ValueSetRequest((int)Math.Round(1000 * m_autoTuneUtils.ResolutionGainAdj, MidpointRounding.AwayFromZero));
							m_kiknvState = KiKnvTuneState.IncreaseKnvNoOvershoot;
							inputs.MinorState = "INCR KNV TO NO OS";
						}
						break;
					case KiKnvTuneState.IncreaseKnvNoOvershoot:
						IncrTilNoOS(inputs, m_knv, m_knvIncrPct);
						if (inputs.MinorStateComplete)
						{
							// restore kp gain
							m_kp.ValueSetRequest(m_initKp);
							// set kiZero to ki
							m_kiZero.ValueSetRequest(m_ki.Value);
							// 1.3 * KnvZero
							m_initKnv = (int)((m_knv.Value) * 1.3);

							m_ki.ValueSetRequest(0);
							m_knv.ValueSetRequest(0);

							inputs.StepTimeBase = 500;
							m_kiknvState = KiKnvTuneState.OutStepResp;
							inputs.MinorState = "OUT STEP RESP";
						}
						break;
					case KiKnvTuneState.OutStepResp:
						m_autoTuneUtils.TestPosnStep();
						if (inputs.MinorStateComplete)
						{
							// set ki to max(kp * 0.005, 1.05 * KiZero)  (to remove any ringing or overshoot)
							m_ki.ValueSetRequest((int)Math.Max(m_kp.Value * 0.005, m_kiZero.Value * 1.05));
							inputs.Os2Tare = Math.Max(inputs.Os2Ampl, 0);
							m_kiknvState = KiKnvTuneState.IncreaseKiRing;
							inputs.MinorState = "INCR KI RING";
						}
						break;
					case KiKnvTuneState.IncreaseKiRing:
						m_autoTuneUtils.IncreaseUntilRinging(inputs, m_ki, m_kiIncrPct, false);
						if (inputs.MinorStateComplete)
						{
							m_kiknvState = KiKnvTuneState.DecreaseKi1Overshoot;
							inputs.MinorState = "REDUCE KI TO 1OS";
						}
						break;
					case KiKnvTuneState.DecreaseKi1Overshoot:
						// The floor of 1.05 times kiZero keeps the final ki above the zero-speed
						// value found earlier.
						ReduceKiToOneOS(inputs, m_ki, m_kiIncrPct, m_kiZero.Value * 1.05);
						if (inputs.MinorStateComplete)
						{
							m_kiknvState = KiKnvTuneState.Idle;
							inputs.MinorState = "CLEANUP";
							m_status = StateStatus.Completed;
						}
						break;
					case KiKnvTuneState.Idle:
						break;
				}
			}
			catch (Exception ex)
			{
				// restore gains on fail
				m_atLogger.LogStatus("KiKnv Error", ex.Message);
				m_ki.ValueSetRequest(m_initKi);
				m_knv.ValueSetRequest(m_initKnv);
				m_kiknvState = KiKnvTuneState.Idle;
				m_status = StateStatus.Failed;
				// The gains are restored and the state set to Idle before rethrowing, so the
				// caller sees the failure.
				throw ex;
			}
		}

		/// <summary>
		/// Set up for KiKnv tuning
		/// </summary>
		/// <param name="inputs"></param>
		private void KiKnvTuneSetup(Inputs inputs)
		{
			// clear os tare
			inputs.Os2Tare = 0;

			// disable fine tuning / track gains / disable non-linear / clear position
			m_fineTuneField.ValueSetRequest(0);
			m_trackGainsFld.ValueSetRequest(0);
			m_disableNonLinear.ValueSetRequest(1);
			m_fineTunePosn.ValueSetRequest(19);
			m_kp.ValueSetRequest(m_kpZero.Value);

			// clear KnvZero / KiZero
			m_ki.ValueSetRequest(0);
			m_knv.ValueSetRequest(0);

			m_kiIncrPct = 0.20;
			m_knvIncrPct = 0.25;

			inputs.StepTimeBase = 500;

			m_autoTuneUtils.PosnStepSetup();
		}

		/// <summary>
		/// Called once per cycle, this brings param to exactly one overshoot. With no overshoot it
		/// rises by incrPct/4 (100 becomes 105 at 0.20). With more than one it is divided by 1 +
		/// incrPct (100 becomes 83). One overshoot must be seen on two evaluations before it
		/// completes. Hitting minVal, or getting more than one overshoot after an increase, also
		/// ends it.
		/// </summary>
		private void ReduceKiToOneOS(Inputs inputs, IParameter<int> param, double incrPct, double minVal = 1)
		{
			if (inputs.MinorStateComplete)
			{
				inputs.MinorStateComplete = false;
				// Marking the step complete makes the first call evaluate the step response left
				// by the previous sub-stage instead of waiting.
				inputs.StepRespComplete = true;
				m_increasedVal = false;
				m_finalAdjustment = false;
				m_exitCnt = 0;
				m_continueCnt = 0;
			}
			// start step response cycle
			if (!inputs.StepRespComplete)
			{
				m_autoTuneUtils.PosnStep(false, false);
				return;
			}

			// check if final adjustment has been made without forming 1 os or  if the adjusted value has been increased and now the os is greater than 1
			if (m_finalAdjustment || (inputs.NumOvershoots > 1 && m_increasedVal))
			{
				m_atLogger.LogStatus("Transition", "Could not get a single OS");
				inputs.MinorStateComplete = true;
				return;
			}

			// if no os, increase value to get to single OS, if one OS exit
			// 1 OS, decrease gains until single OS is formed then indicate state is complete

			switch (inputs.NumOvershoots)
			{
				case 0:
					// handle outlying case where a 1os is obtained after increasing a value 
					if (m_exitCnt > 0)
					{
						m_continueCnt++;
						// if the one os is not present by the second consecutive attempt you can proceed
						if (m_continueCnt >= 2)
						{
							m_exitCnt = 0;
							m_continueCnt = 0;
						}
					}
					if (m_exitCnt == 0)
					{
						param.ValueSetRequest((int)(param.Value * (1 + (incrPct / 4.0))));
						m_increasedVal = true;
					}
					break;
				case 1:
					// Test exiting on second attempt of 1 OS
					m_exitCnt++;
					if (m_exitCnt >= 2)
					{
						m_atLogger.LogStatus("Transition", $"One OS seen: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
						inputs.MinorStateComplete = true;
						return;
					}
					break;
				default:
					// handle outlying case where os greater than 1 even after decreasing parameter by two iterations, continue iteration if this occurs twice
					if (m_exitCnt > 0)
					{
						m_continueCnt++;
						// if the os greater than 1 is not present by the second consecutive attempt you can proceed
						if (m_continueCnt >= 2)
						{
							m_exitCnt = 0;
							m_continueCnt = 0;
						}
					}

					if (m_exitCnt == 0)
					{
						param.ValueSetRequest((int)(param.Value / (1 + incrPct)));
						// Clamping to minVal sets the final flag, so the next evaluation ends the
						// search.
						if (param.Value <= minVal)
						{
							param.ValueSetRequest((int)minVal);
							m_finalAdjustment = true;
						}
					}
					break;
			}
			// The count is preset to 2 before each new step is started for the next evaluation.
			inputs.NumOvershoots = 2;
			m_autoTuneUtils.PosnStep(false, false);
		}

		/// <summary>
		/// Raises param by incrPct per step response until the first overshoot becomes small enough
		/// or stops improving, then makes one half-size increase.
		/// </summary>
		private void IncrTilNoOS(Inputs inputs, IParameter<int> param, double incrPct)
		{
			if (inputs.MinorStateComplete)
			{
				inputs.MinorStateComplete = false;
				m_exitCnt = 0;
				m_continueCnt = 0;
				m_finalAdjustment = false;
				// Any improvement is acceptable and measured seperately from the 0.005 defined below
				m_osImproveThresh = (inputs.Os1Ampl + 0.015) / 2;
				inputs.StepRespComplete = true;
				m_autoTuneUtils.PosnStep(false, false);
				return;
			}

			// start step response cycle
			if (!inputs.StepRespComplete)
			{
				m_autoTuneUtils.PosnStep(false, false);
				return;
			}

			// The search stops rising on a final adjustment, no overshoot, or param at its
			// maximum. It also stops when the amplitude is at or below the threshold, or knv
			// exceeds ki*1000*ResolutionGainAdj, and in the same step the amplitude fell by no
			// more than 0.01 from the last step.
			if (m_finalAdjustment ||
				inputs.NumOvershoots == 0 ||
				param.Value == param.MaxValue ||
				(
					((inputs.Os1Ampl <= m_osImproveThresh) || ((m_knv.Value > (m_ki.Value * 1000 * m_autoTuneUtils.ResolutionGainAdj)))) &&
					(inputs.Os1Ampl > (inputs.LastOs1Ampl - 0.01))
				)
			)
			{
				if (m_finalAdjustment || (inputs.Os1Ampl <= 0.005))
				{
					m_atLogger.LogStatus("Transition", inputs.NumOvershoots == 0 ? "No OS seen" : "No OS improvement seen");
					inputs.MinorStateComplete = true;
					return;
				}
				// Only if the amplitude is still above 0.005 is a half step applied (×1.125 at
				// 0.25); the next evaluation then completes the search.
				param.ValueSetRequest((int)(param.Value * (1 + (incrPct / 2.0))));
				m_finalAdjustment = true;
			}
			else
			{
				// Worked example: 1000 becomes 1250 at 0.25.
				param.ValueSetRequest((int)(param.Value * (1 + incrPct)));
			}
			inputs.NumOvershoots = 2;
			m_autoTuneUtils.PosnStep(false, false);
		}

		public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
		{
			m_kp.ValueSetRequest(m_initKp);
			// m_initKnv holds 1.3 times the tuned knv only after that sub-stage completed;
			// otherwise it is 0 from TransitionInto.
			m_knv.ValueSetRequest(m_initKnv);
			m_fineTuneField.ValueSetRequest(1);
			m_disableNonLinear.ValueSetRequest(0);
			m_kiknvState = KiKnvTuneState.Idle;
			inputs.MinorState = "COMPLETE";
			m_atLogger.LogStatus("KiKnv Complete", "");
		}

		/// <summary>
		/// Sub-stages in the order PerformActions moves through them after Setup; resonance and
		/// failure jump straight to Idle.
		/// </summary>
		enum KiKnvTuneState
		{
			Idle,
			Setup,
			StepResp,
			IncreaseKiZeroRing,
			DecreaseKiZero1Overshoot,
			IncreaseKnvNoOvershoot,
			OutStepResp,
			IncreaseKiRing,
			DecreaseKi1Overshoot,
		}
	}
}
