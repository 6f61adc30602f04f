/*
 * Adapts a string value source to the ICliNodeParam<string> interface by handing each call
 * straight to the wrapped cliIValue<string>. Write failures are logged and posted as
 * ExceptionEvents; WriteNonVolatile is only a stored flag, and there is no non-volatile copy to
 * restore.
 */
using System;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class CliNodeString : ICliNodeParam<string>
    {
        private readonly cliIValue<string> m_valueString;
        private readonly ILogger<CliNodeString> m_logger = LoggerFactorySingleton.Instance.CreateLogger<CliNodeString>();
        private readonly IEventCollection m_events = EventCollection.Instance;

        public CliNodeString(cliIValue<string> valueString)
        {
            m_valueString = valueString;
        }

        /// <summary>
        /// There is no default read from the node; a reload writes an empty string through the
        /// normal write path.
        /// </summary>
        public void ReloadDefault()
        {
            Value(string.Empty);
        }

        public string Value()
        {
            return m_valueString.Value();
        }

        public void Value(string newValue)
        {
            try
            {
                m_valueString.Value(newValue);
            }
            catch (Exception e)
            {
                m_logger.LogWarning("Failed to write to CliNodeString parameter with exception: " + e.Message);
                m_events.Add(new ExceptionEvent(e));
            }
        }

        public void AutoRefresh(bool newState)
        {
            m_valueString.AutoRefresh(newState);
        }

        public bool AutoRefresh()
        {
            return m_valueString.AutoRefresh();
        }

        public bool Exists()
        {
            return m_valueString.Exists();
        }

        public void Refresh()
        {
            m_valueString.Refresh();
        }

        public bool IsVolatile()
        {
            return m_valueString.IsVolatile();
        }

        public bool WriteNonVolatile { get; set; }

        public void RestoreNvmValue() {
            // No-op for this case.
        }
    }

    
}
