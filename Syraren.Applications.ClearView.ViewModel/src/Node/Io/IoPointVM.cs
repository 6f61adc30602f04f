/*
 * Wraps one model IIoPoint for WPF binding. Getters read straight from the model. Setters write to
 * the model only when the matching write-access flag is true and, for text, only when it parses as
 * uint. Model change events become PropertyChanged notifications. The constructor attaches a
 * handler to each model event, and Dispose removes exactly the same set, so the two lists must be
 * kept in step. Config changes are re-raised through a local event with this view model as sender,
 * while ValueChanged, OverloadedChanged and HasSupportingParamChanged hand out the model's own
 * events.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using sFndCLIWrapper;
#nullable disable

namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    public class IoPointVM : ObservableObject, IIoPointVM, IDisposable, IRebindToActiveNode
    {
        /// <summary>
        /// The single model point that every member delegates to; it is set once in the
        /// constructor.
        /// </summary>
        private readonly IIoPoint m_ioPoint;

        private bool m_disposed = false;
        /// <summary>
        /// Local event, so that ConfigChanged subscribers receive this view model as sender rather
        /// than the model point.
        /// </summary>
        private readonly WeakEvent<ValueChangedEventArgs<IoPointConfig>> m_configChangedOverwrite = new WeakEvent<ValueChangedEventArgs<IoPointConfig>>();

        /// <summary>
        /// ioPoint is not checked; a null argument throws NullReferenceException at the first
        /// AddHandler.
        /// </summary>
        public IoPointVM(IIoPoint ioPoint)
        {
            m_ioPoint = ioPoint;

            m_ioPoint.ConfigWriteAccessChanged
                .AddHandler(ConfigWriteAccess_ValueChanged);
            m_ioPoint.ConfigChanged
                .AddHandler(Config_ValueChanged);
            m_ioPoint.ValueWriteAccessChanged
                .AddHandler(ValueWriteAccess_ValueChanged);
            m_ioPoint.ValueChanged
                .AddHandler(Value_ValueChanged);
            m_ioPoint.OverloadedChanged
                .AddHandler(Overloaded_ValueChanged);
            m_ioPoint.HasSupportingParamChanged
                .AddHandler(HasSupportingParam_ValueChanged);
            m_ioPoint.SupportingParamWriteAccessChanged
                .AddHandler(SupportingParamWriteAccess_ValueChanged);
            m_ioPoint.SupportingParamChanged
                .AddHandler(SupportingParam_ValueChanged);
            // The four DigiLog events are reached with ?., so a model that returns null for them
            // is still accepted; the other eight events must be non-null.
            m_ioPoint.DigiLogLowThreshChanged
                ?.AddHandler(DigiLogLowThresh_ValueChanged);
            m_ioPoint.DigiLogLowWriteAccessChanged
                ?.AddHandler(DigiLogLowThresh_WriteAccessChanged);
            m_ioPoint.DigiLogHighThreshChanged
                ?.AddHandler(DigiLogHighThresh_ValueChanged);
            m_ioPoint.DigiLogHighWriteAccessChanged
                ?.AddHandler(DigiLogHighThresh_WriteAccessChanged);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            get
            {
                // Same fixed one-element list as the other I/O point view models, rebuilt on each
                // read.
                return new List<cliNodeIds>()
                    { cliNodeIds.NODEID_IP_HUB };
            }
        }

        public IoPointName Name
        {
            get { return m_ioPoint.Name; }
        }

        public bool SupportsConfig(IoPointConfig config)
        {
            return m_ioPoint.SupportsConfig(config);
        }

        public bool ConfigWriteAccess
        {
            get { return m_ioPoint.ConfigWriteAccess; }
        }
        private void ConfigWriteAccess_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ConfigWriteAccess));
        }

        public IoPointConfig Config
        {
            get { return m_ioPoint.Config; }
            set
            {
                // A refused write raises PropertyChanged, so WPF re-reads the getter and the
                // control snaps back to the model's config instead of showing the refused choice.
                if (ConfigWriteAccess)
                {
                    // No notification is raised here; it arrives when the model raises
                    // ConfigChanged and Config_ValueChanged runs.
                    m_ioPoint.Config = value;
                }
                else
                {
                    OnPropertyChanged(nameof(Config));
                }
            }
        }

        public IWeakEvent<ValueChangedEventArgs<IoPointConfig>> ConfigChanged
        {
            get
            {
                return m_configChangedOverwrite;
            }
        }

        private void Config_ValueChanged(object sender, ValueChangedEventArgs<IoPointConfig> args)
        {
            // Forwards the same args but with this as sender, then tells bindings to re-read
            // Config.
            m_configChangedOverwrite.Invoke(this, args);
            OnPropertyChanged(nameof(Config));
        }

        public bool ValueWriteAccess
        {
            get { return m_ioPoint.ValueWriteAccess; }
        }
        private void ValueWriteAccess_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ValueWriteAccess));
        }

        public string Value
        {
            // Formatted with the current culture; uint.TryParse in the setter also uses the
            // current culture, so the text round-trips.
            get { return m_ioPoint.Value.ToString(CultureInfo.CurrentCulture); }
            set
            {
                // Parsing fails for empty text, non-digits, negatives such as "-1", or anything
                // above uint.MaxValue such as "4294967296". Those inputs, like missing write
                // access, only refresh the bound text back to the model's value.
                if (ValueWriteAccess && uint.TryParse(value, out uint parsedValue))
                {
                    m_ioPoint.Value = parsedValue;
                }
                else
                {
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public bool OnOffValue
        {
            get
            {
                // Analog points count as on only above 300, so 301 is on and 300 is off; every
                // other config treats any non-zero value as on.
                switch (m_ioPoint.Config)
                {
                    case IoPointConfig.AnalogIn:
                        return m_ioPoint.Value > 300;
                }

                return m_ioPoint.Value > 0;
            }
            set
            {
                // The setter compares against the getter and writes 0 for off, or for on the
                // smallest value the getter reads as on: 301 for analog, 1 otherwise. For example,
                // with Value 7 on a digital point, setting true writes nothing and just refreshes
                // the binding, while setting false writes 0.
                if (ValueWriteAccess && (value != OnOffValue))
                {
                    m_ioPoint.Value = value
                        ? (m_ioPoint.Config == IoPointConfig.AnalogIn ? 301u : 1u)
                        : 0;
                }
                else
                {
                    OnPropertyChanged(nameof(OnOffValue));
                }
            }
        }

        private void Value_ValueChanged(object sender, EventArgs args)
        {
            // Both properties derive from the model's Value, so each change must refresh both.
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(OnOffValue));
        }

        public IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged
        {
            // Returns the model's event directly, so these subscribers see the model point as
            // sender, unlike ConfigChanged.
            get { return m_ioPoint.ValueChanged; }
        }

        public bool Overloaded
        {
            get { return m_ioPoint.Overloaded; }
        }

        private void Overloaded_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(Overloaded));
        }

        public IWeakEvent<EventArgs> OverloadedChanged
        {
            get { return m_ioPoint.OverloadedChanged; }
        }

        public bool HasSupportingParam
        {
            get { return m_ioPoint.HasSupportingParam; }
        }

        private void HasSupportingParam_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(HasSupportingParam));
        }

        public IWeakEvent<EventArgs> HasSupportingParamChanged
        {
            get { return m_ioPoint.HasSupportingParamChanged; }
        }

        public bool SupportingParamWriteAccess
        {
            get { return m_ioPoint.SupportingParamWriteAccess; }
        }

        private void SupportingParamWriteAccess_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(SupportingParamWriteAccess));
        }

        public string SupportingParam
        {
            // Follows the same format, parse and write-access rules as Value, gated by
            // SupportingParamWriteAccess.
            get { return m_ioPoint.SupportingParam.ToString(CultureInfo.CurrentCulture); }
            set
            {
                if (SupportingParamWriteAccess && uint.TryParse(value, out uint parsedValue))
                {
                    m_ioPoint.SupportingParam = parsedValue;
                }
                else
                {
                    OnPropertyChanged(nameof(SupportingParam));
                }
            }
        }

        private void SupportingParam_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            OnPropertyChanged(nameof(SupportingParam));
        }

        public bool DigiLogLowThreshWriteAccess
        {
            // Reads the model's DigiLogLowWriteAccess; the change handler raises this property's
            // name, not the model's.
            get => m_ioPoint.DigiLogLowWriteAccess;
        }

        private void DigiLogLowThresh_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(DigiLogLowThreshWriteAccess));
        }

        public string DigiLogLowThresh
        {
            get => m_ioPoint.DigiLogLowThresh.ToString(CultureInfo.CurrentCulture);
            set
            {
                // An accepted value is written to the model, and the refresh then comes from
                // DigiLogLowThreshChanged. A refused value re-raises PropertyChanged, so the box
                // shows the model's threshold again.
                if (DigiLogLowThreshWriteAccess && uint.TryParse(value, out uint parsedValue))
                {
                    m_ioPoint.DigiLogLowThresh = parsedValue;
                }
                else
                {
                    OnPropertyChanged(nameof(DigiLogLowThresh));
                }
            }
        }

        /// <summary>
        /// The byte[] payload is ignored; bindings re-read the threshold from the model through the
        /// getter.
        /// </summary>
        private void DigiLogLowThresh_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            OnPropertyChanged(nameof(DigiLogLowThresh));
        }

        public bool DigiLogHighThreshWriteAccess
        {
            get => m_ioPoint.DigiLogHighWriteAccess;
        }

        private void DigiLogHighThresh_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(DigiLogHighThreshWriteAccess));
        }

        public string DigiLogHighThresh
        {
            get => m_ioPoint.DigiLogHighThresh.ToString(CultureInfo.CurrentCulture);
            set
            {
                // Same rule as the low threshold, gated by DigiLogHighThreshWriteAccess.
                if (DigiLogHighThreshWriteAccess && uint.TryParse(value, out uint parsedValue))
                {
                    m_ioPoint.DigiLogHighThresh = parsedValue;
                }
                else
                {
                    OnPropertyChanged(nameof(DigiLogHighThresh));
                }
            }
        }

        private void DigiLogHighThresh_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            OnPropertyChanged(nameof(DigiLogHighThresh));
        }

        /// <summary>
        /// Disposes the local config event and detaches every handler the constructor attached,
        /// using the same ?. guards, so a point without DigiLog events disposes without throwing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_configChangedOverwrite.Dispose();

                    m_ioPoint.ConfigWriteAccessChanged
                        .RemoveHandler(ConfigWriteAccess_ValueChanged);
                    m_ioPoint.ConfigChanged
                        .RemoveHandler(Config_ValueChanged);
                    m_ioPoint.ValueWriteAccessChanged
                        .RemoveHandler(ValueWriteAccess_ValueChanged);
                    m_ioPoint.ValueChanged
                        .RemoveHandler(Value_ValueChanged);
                    m_ioPoint.OverloadedChanged
                        .RemoveHandler(Overloaded_ValueChanged);
                    m_ioPoint.HasSupportingParamChanged
                        .RemoveHandler(HasSupportingParam_ValueChanged);
                    m_ioPoint.SupportingParamWriteAccessChanged
                        .RemoveHandler(SupportingParamWriteAccess_ValueChanged);
                    m_ioPoint.SupportingParamChanged
                        .RemoveHandler(SupportingParam_ValueChanged);
                    m_ioPoint.DigiLogLowThreshChanged
                        ?.RemoveHandler(DigiLogLowThresh_ValueChanged);
                    m_ioPoint.DigiLogLowWriteAccessChanged
                        ?.RemoveHandler(DigiLogLowThresh_WriteAccessChanged);
                    m_ioPoint.DigiLogHighThreshChanged
                        ?.RemoveHandler(DigiLogHighThresh_ValueChanged);
                    m_ioPoint.DigiLogHighWriteAccessChanged
                        ?.RemoveHandler(DigiLogHighThresh_WriteAccessChanged);
                }

                // Set after the work, so a later Dispose call skips the whole detach step.
                m_disposed = true;
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
