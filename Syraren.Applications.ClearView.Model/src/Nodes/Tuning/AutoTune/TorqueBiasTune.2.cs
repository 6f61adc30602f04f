/*
 * Measures a torque bias by averaging captured torque. TransitionInto sets the scope to TrqMeas
 * and starts a 5000 settle delay. After the delay, PerformActions forces a 2000 capture. On a
 * later call, when WaitForScope is false again and ScopeData is present, it averages the data,
 * scales the average by IMax / 100 and writes it to TrqBias. It then records that value as
 * PendingTorqueBias, requests zero on m_ki and completes.
 */
using System;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    class TorqueBiasTune : IAutoTuneState<Inputs, Outputs>
    {
        private StateStatus m_status;

        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly IAutoTuneLogger m_atLogger;

        /// <summary>
        /// Holds whichever of KP or FE_KP resolved in the constructor; it is zeroed when the stage
        /// completes.
        /// </summary>
        private readonly IParameter<int> m_ki;
        private readonly IParameter<double> m_trqBias;
        private readonly IParameter<double> m_iMax;

        private double m_settledTime;
        /// <summary>
        /// Separates the single forced-capture call from the later calls that wait for its data.
        /// </summary>
        private bool m_triggered;

        #region Constructor
        public TorqueBiasTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils, IAutoTuneLogger atLogger)
        {
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;

            //get params
            if (!paramCollection.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.KP, out var kp) &&
                !paramCollection.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.FE_KP, out kp))
            {
                // Reached only when neither the KP key nor the FE_KP key resolves.
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.TrqBias, out IParameter<double> trqBias))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.IMax, out IParameter<double> iMax))
            {
                throw new Exception();
            }

            //params
            m_ki = kp;
            m_trqBias = trqBias;
            m_iMax = iMax;
        }
        #endregion

        #region IAutoTuneState Members
        public AtMajorState AutoTuneState()
        {
            return AtMajorState.TorqueBiasTune;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            inputs.MinorStateComplete = true;

            m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.TrqMeas, 100);
            // Settle deadline in inputs.TotalTime units; no capture starts before it.
            m_settledTime = inputs.TotalTime + 5000;
            m_triggered = false;
            inputs.WaitForScope = false;
            inputs.MinorState = "SETTLE";
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                if (m_autoTuneUtils.AlertPresent())
                {
                    m_status = StateStatus.Failed;
                    return;
                }

                // Waits until the settle deadline has passed and no scope capture is pending.
                if (m_settledTime > inputs.TotalTime || inputs.WaitForScope)
                {
                    return;
                }

                if (!m_triggered)
                {
                    // WaitForScope is set here but never cleared in this class, so the result is
                    // read only after the Inputs owner clears it.
                    inputs.WaitForScope = true;
                    m_atLogger.LogStatus("Forcing trigger", "");
                    m_autoTuneUtils.StartDataAcqTask(2000, false);
                    m_triggered = true;
                    inputs.MinorState = "CAPTURE";
                }
                else
                {
                    if (m_autoTuneUtils.ScopeData == null)
                    {
                        return;
                    }

                    double tempTrqAve = m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, 0, m_autoTuneUtils.ScopeData.Count);

                    // The average of all samples is scaled by IMax / 100; for example, an average
                    // of 20 with IMax 5 requests a bias of 1.0.
                    m_trqBias.ValueSetRequest(tempTrqAve * m_iMax.Value / 100.0);
                    inputs.PendingTorqueBias = m_trqBias.Value;
                    m_ki.ValueSetRequest(0);
                    inputs.MinorState = "COMPLETE";
                    m_atLogger.LogStatus("Trq Bias", "");
                    m_status = StateStatus.Completed;
                }
            }
            catch (Exception exception)
            {
                m_atLogger.LogStatus("TrqBias Error", exception.Message);
                m_status = StateStatus.Failed;
                throw exception;
            }
        }

        /// <summary>
        /// No settings are changed on entry that need restoring, so nothing is done here.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
        }
        #endregion
    }
}
