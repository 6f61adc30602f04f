/*
 * Measures the holding torque and writes it as the torque bias. TransitionInto points the scope at
 * measured torque and sets a settle deadline 5000 units of inputs.TotalTime ahead. PerformActions
 * is polled: it waits for that deadline, starts one untriggered capture, and once ScopeData is
 * present averages it into TrqBias and zeros m_ki. WaitForScope is set when the capture starts,
 * and nothing here clears it.
 */
#nullable enable
using System;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    internal class TorqueBiasTune :
        IAutoTuneState<Inputs, Outputs>
    {
        #region Private Members
        #region General
        private StateStatus m_status;

        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly AutoTuneLogger m_atLogger;
        #endregion

        #region Parameter Interfaces

        private readonly Model.Parameters.IParameter<int> m_ki;
        private readonly Model.Parameters.IParameter<double> m_trqBias;
        private readonly Model.Parameters.IParameter<double> m_iMax;
        #endregion

        /// <summary>
        /// Deadline in inputs.TotalTime units before which no capture is started.
        /// </summary>
        private double m_settledTime;
        /// <summary>
        /// Ensures only one capture is started per entry into the state.
        /// </summary>
        private bool m_triggered;

        private bool m_disposed;
        #endregion

        public TorqueBiasTune(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, AutoTuneLogger atLogger)
        {
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;

            // m_ki comes from Kp, or from KpOut when Kp is absent. TorqueBias and Imax are
            // required, and anything missing throws.
            if (paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.Kp, out Model.Parameters.IParameter<int>? ki) ||
                paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.KpOut, out ki))
            {
                if (paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.TorqueBias, out Model.Parameters.IParameter<double>? trqBias) &&
                    paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.IMax, out Model.Parameters.IParameter<double>? iMax))
                {
                    m_ki = ki;
                    m_iMax = iMax;
                    m_trqBias = trqBias;
                    return;
                }
            }

            throw new InvalidOperationException("Error initializing AutoTune - TorqueBiasTune: Node Parameter or Command missing.");
        }

        #region IAutoTuneState Implementation

        public AtMajorState AutoTuneState() => AtMajorState.TorqueBiasTune;

        public StateStatus Status() => m_status;

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            inputs.MinorStateComplete = true;
            m_autoTuneUtils.ChangeMonState(Scope.ScopeVariable.TrqMeas, 100, 0);
            // Gives the axis 5000 units of inputs.TotalTime to settle before the capture starts.
            m_settledTime = inputs.TotalTime + 5000;
            m_triggered = false;
            inputs.WaitForScope = false;
            inputs.MinorState = "SETTLE";
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // An alert fails the state before any capture.
                if (m_autoTuneUtils.AlertPresent())
                {
                    Utilities.Logging.TekLogger.LogWarn("Shutdown while tuning TrqBias");
                    m_status = StateStatus.Failed;
                    return;
                }

                // Waits until settled and, once the capture is started, until WaitForScope is
                // cleared.
                if ((m_settledTime > inputs.TotalTime) || inputs.WaitForScope)
                    return;

                if (!m_triggered)
                {
                    inputs.WaitForScope = true;
                    m_atLogger.LogStatus("Forcing trigger");
                    // Untriggered, so the capture starts at once.
                    m_autoTuneUtils.StartDataAcqTask(2000, false);
                    m_triggered = true;
                    inputs.MinorState = "CAPTURE";
                }
                else
                {
                    // Nothing is written until capture data exists.
                    if (m_autoTuneUtils.ScopeData is null)
                        return;
                    var result = m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, 0, m_autoTuneUtils.ScopeData.Count);
                    // The average over all points is scaled by Imax / 100, so an average of 20
                    // with Imax 5 gives a bias of 1.0.
                    m_trqBias.ValueSetRequest(result * m_iMax.Value / 100);
                    inputs.PendingTorqueBias = m_trqBias.Value;

                    m_ki.ValueSetRequest(0);

                    inputs.MinorState = "COMPLETE";
                    m_atLogger.LogStatus("Trq Bias");
                    m_status = StateStatus.Completed;
                }
            }
            catch (Exception e)
            {
                // Failures are logged, mark the state Failed, and are rethrown.
                m_atLogger.LogStatus("TrqBias Error", e.Message);
                Utilities.Logging.TekLogger.LogError(e);
                m_status = StateStatus.Failed;
                throw;
            }
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Do nothing
        }

        #endregion
        #region Dispose
        /// <summary>
        /// Called by the Dispose method to actually dispose resources.
        /// </summary>
        /// <param name="disposing">If true, additional resources should be cleaned up.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
