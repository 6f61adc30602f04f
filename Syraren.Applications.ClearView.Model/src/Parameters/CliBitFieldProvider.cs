/*
 * Reads and writes a bit-field parameter's raw bytes on a node, mirroring each write to the
 * parameter's non-volatile copy at index plus 128 while WriteNonVolatile is on. Write failures are
 * not rethrown: they are logged as warnings and added to the shared event collection as
 * ExceptionEvents.
 */
using System;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class CliBitFieldProvider : ICliBitFieldProvider
    {
        private readonly cliIInfoEx m_cliIInfoEx;
        private readonly uint m_paramIndex;
        private readonly bool m_nvm;
        private readonly ILogger<CliBitFieldProvider> m_logger = LoggerFactorySingleton.Instance.CreateLogger<CliBitFieldProvider>();
        private readonly IEventCollection m_events = EventCollection.Instance;

        private bool m_writeNonVolatile;

        public CliBitFieldProvider(cliIInfoEx cliIInfoEx, cliIParamInfo paramInfo)
        {
            m_cliIInfoEx = cliIInfoEx;
            m_paramIndex = paramInfo.ParamNum;
            m_nvm = paramInfo.NonVolatile;
            // Mirroring starts on for non-volatile parameters and can never be turned on for
            // others.
            m_writeNonVolatile = m_nvm;
        }

        public byte[] ParameterRaw() => m_cliIInfoEx.ParameterRaw(m_paramIndex);

        /// <summary>
        /// A failed live write skips the mirror step, because the exception leaves the try before
        /// SyncNvmValue.
        /// </summary>
        public void ParameterRaw(byte[] data)
        {
            try
            {
                m_cliIInfoEx.ParameterRaw(m_paramIndex, data);
                SyncNvmValue(data);
            }
            catch (Exception e)
            {
                m_logger.LogWarning($"Failed to write to parameter {m_paramIndex} with exception: {e.Message}");
                m_events.Add(new ExceptionEvent(e));
            }
        }

        public bool WriteNonVolatile
        {
            get { return m_writeNonVolatile; }
            set
            {
                // ANDing with m_nvm forces false for volatile parameters. When mirroring is
                // switched on, the current node value is copied to the non-volatile slot;
                // switching it off writes nothing.
                value &= m_nvm;
                if (m_writeNonVolatile != value)
                {
                    m_writeNonVolatile = value;
                    SyncNvmValue(ParameterRaw());
                }
            }
        }

        private void SyncNvmValue(byte[] data)
        {
            if (m_writeNonVolatile)
            {
                try
                {
                    m_cliIInfoEx.ParameterRaw(m_paramIndex + 128, data);
                }
                catch (Exception e)
                {
                    m_logger.LogWarning($"Failed to sync NVM value for parameter {m_paramIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
        }

        /// <summary>
        /// Copies the non-volatile slot back to the live parameter. The read of the slot is outside
        /// the try, so its exceptions reach the caller, while write failures are logged.
        /// </summary>
        public void RestoreNvmValue() {
            if (m_nvm) {
                var paramsNVM = (ushort) (m_paramIndex + 128u);
                var store = m_cliIInfoEx.ParameterRaw(paramsNVM);

                try {
                    m_cliIInfoEx.ParameterRaw(m_paramIndex, store);
                } catch (Exception e) {
                    m_logger.LogWarning($"Failed to restore NVM for parameter {m_paramIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
        }
    }
}
