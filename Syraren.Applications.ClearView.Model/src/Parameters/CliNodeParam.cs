/*
 * Wraps one numeric node parameter as type T. Every value crosses the node interface as a double:
 * reads are converted to T with Convert.ChangeType, and writes are converted to double, sent to
 * the parameter and, while WriteNonVolatile is on, mirrored to index plus 128. Write, reload and
 * restore failures are logged and posted as ExceptionEvents, not rethrown. Several interface
 * members throw NotSupportedException.
 */
using System;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class CliNodeParam<T> : ICliNodeParam<T> where T : IConvertible
    {
        private readonly cliINode m_node;
        private readonly uint m_paramIndex;
        /// <summary>
        /// Holds 0 converted to T unless the parameter info says base limits are used.
        /// </summary>
        private readonly T m_baseMinValue = GetAsT(0);
        private readonly T m_baseMaxValue = GetAsT(0);
        private readonly bool m_nvm;
        private readonly bool m_useBaseMinMax;
        private readonly ILogger<CliNodeParam<T>> m_logger = LoggerFactorySingleton.Instance.CreateLogger<CliNodeParam<T>>();
        private readonly IEventCollection m_events = EventCollection.Instance;

        private bool m_writeNonVolatile;

        public CliNodeParam(cliINode node, cliIParamInfo paramInfo)
        {
            m_node = node;
            m_paramIndex = paramInfo.ParamNum;
            m_nvm = paramInfo.NonVolatile;
            m_writeNonVolatile = m_nvm;

            // Assigns the flag and tests it in the same step; the limits are read only when it is
            // true.
            if (m_useBaseMinMax = paramInfo.UseBaseMinMax)
            {
                m_baseMinValue = GetAsT(paramInfo.BaseMinValue);
                m_baseMaxValue = GetAsT(paramInfo.BaseMaxValue);
            }
        }

        /// <summary>
        /// For an integral T, Convert.ChangeType rounds to the nearest value, with ties going to
        /// even: 2.6 reads as 3 and 2.5 as 2.
        /// </summary>
        public T Value() => GetAsT(m_node.Info.Ex.Parameter(m_paramIndex));

        private static double GetAsDouble(IConvertible value)
        {
            return Convert.ToDouble(value);
        }

        private static T GetAsT(IConvertible value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// A failed live write skips the mirror, since the exception bypasses SyncNvmValue.
        /// </summary>
        public void Value(T newValue)
        {
            try
            {
                var data = GetAsDouble(newValue);
                m_node.Info.Ex.Parameter(m_paramIndex, data);
                SyncNvmValue(data);
            }
            catch (Exception e)
            {
                m_logger.LogWarning($"Failed to write to parameter {m_paramIndex} with exception: {e.Message}");
                m_events.Add(new ExceptionEvent(e));
            }
        }

        public void ReloadDefault()
        {
            try
            {
                m_node.Info.Ex.ParameterReloadDefault(m_paramIndex);
            }
            catch (Exception e)
            {
                m_logger.LogWarning($"Failed to restore default value for parameter {m_paramIndex} with exception: {e.Message}");
                m_events.Add(new ExceptionEvent(e));
            }
        }

        public T BaseMinValue => m_baseMinValue;
        public T BaseMaxValue => m_baseMaxValue;
        public bool UseBaseMinMax => m_useBaseMinMax;
        public void Refresh()
        {
            throw new NotSupportedException();
        }

        public bool Exists()
        {
            throw new NotSupportedException();
        }

        public void AutoRefresh(bool newState)
        {
            throw new NotSupportedException();
        }

        public bool AutoRefresh()
        {
            throw new NotSupportedException();
        }

        public bool IsVolatile()
        {
            throw new NotSupportedException();
        }

        public bool WriteNonVolatile
        {
            get { return m_writeNonVolatile; }
            set
            {
                // ANDing with m_nvm keeps mirroring off for volatile parameters. When it is
                // switched on, the value now on the node is copied to the non-volatile slot.
                value &= m_nvm;
                if (m_writeNonVolatile != value)
                {
                    m_writeNonVolatile = value;
                    SyncNvmValue(m_node.Info.Ex.Parameter(m_paramIndex));
                }
            }
        }

        private void SyncNvmValue(double value)
        {
            if (m_writeNonVolatile)
            {
                try
                {
                    m_node.Info.Ex.Parameter(m_paramIndex + 128, value);
                }
                catch (Exception e)
                {
                    m_logger.LogWarning($"Failed to sync NVM value for parameter {m_paramIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
        }

        /// <summary>
        /// Reads the non-volatile slot and writes it to the live parameter inside one try, so a
        /// failed read or write is logged and not thrown.
        /// </summary>
        public void RestoreNvmValue() {
            if (m_nvm) {
                try {
                    var paramsNVM = (ushort) (m_paramIndex + 128u);
                    var value = m_node.Info.Ex.Parameter(paramsNVM);
                    m_node.Info.Ex.Parameter( m_paramIndex, value);
                } catch (Exception ex) {
                    m_logger.LogWarning( $"Failed to restore NVM value for parameter {m_paramIndex} with exception: {ex.Message}");
                    m_events.Add(new ExceptionEvent(ex));
                }
            }
        }
    }
}
