/*
 * Supplies an IIoPointVM that has no node behind it. Every property holds a fixed default, and
 * setters only store values in auto-properties. Nothing here raises PropertyChanged or invokes the
 * weak events. The private events exist so the event properties always hand back an object that
 * can be subscribed to, and m_disposed makes a second Dispose call do nothing.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using sFndCLIWrapper;
#nullable disable

namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    public class EmptyIoPointVM : ObservableObject, IIoPointVM, IDisposable, IRebindToActiveNode
    {
        /// <summary>
        /// Guards Dispose(bool) so the event disposal runs at most once, however many times Dispose
        /// is called.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// This is never invoked here, so subscribers get a real event object that simply never
        /// fires and can call AddHandler without a null check.
        /// </summary>
        private readonly WeakEvent<ValueChangedEventArgs<IoPointConfig>> m_dummyConfigChangedEvent = new WeakEvent<ValueChangedEventArgs<IoPointConfig>>();
        private readonly WeakEvent<ValueChangedEventArgs<uint>> m_dummyValueChangedEvent = new WeakEvent<ValueChangedEventArgs<uint>>();
        private readonly WeakEvent<EventArgs> m_dummyOverloadedValueChangedEvent = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_dummyHasSupportingParamChangedEvent = new WeakEvent<EventArgs>();

        /// <summary>
        /// The unchecked cast lets the constant -1 convert even when the enum's underlying type is
        /// unsigned, where it wraps to that type's maximum value.
        /// </summary>
        public IoPointName Name { get; } = unchecked((IoPointName)(-1));

        /// <summary>
        /// Writes only change this auto-property and raise no PropertyChanged, so a bound control
        /// is not told of the change.
        /// </summary>
        public IoPointConfig Config { get; set; } = unchecked((IoPointConfig)(-1));

        /// <summary>
        /// Like the other text properties, this defaults to "0", so bound text shows a number
        /// rather than empty text.
        /// </summary>
        public string Value { get; set; } = "0";

        public string SupportingParam { get; set; } = "0";

        public string DigiLogLowThresh { get; set; } = "0";

        public string DigiLogHighThresh { get; set; } = "0";

        /// <summary>
        /// Returns a dummy list to make this instance compatible with IIoPointVM
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            // Builds a new one-element list on every read, so no two reads return the same
            // instance.
            get
            {
                return new List<cliNodeIds>()
                    { cliNodeIds.NODEID_IP_HUB };
            }
        }

        /// <summary>
        /// Returns false to make this instance compatible with IIoPointVM
        /// </summary>
        public bool SupportsConfig(IoPointConfig config) => false;

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool ConfigWriteAccess { get; }

        /// <summary>
        /// Exposes the private event through the IWeakEvent interface; callers can subscribe, but
        /// nothing in this class ever invokes it.
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<IoPointConfig>> ConfigChanged => m_dummyConfigChangedEvent;

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool ValueWriteAccess { get; }

        /// <summary>
        /// Unlike the other bool members, this has a setter, so a two-way binding can write it, but
        /// no change notification follows.
        /// </summary>
        public bool OnOffValue { get; set; }

        public IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged => m_dummyValueChangedEvent;

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool Overloaded { get; }

        public IWeakEvent<EventArgs> OverloadedChanged => m_dummyOverloadedValueChangedEvent;

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool Status { get; }

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool HasSupportingParam { get; }

        /// <summary>
        /// Returns a dummy event to make this instance compatible with IIoPointVM
        /// </summary>
        public IWeakEvent<EventArgs> HasSupportingParamChanged => m_dummyHasSupportingParamChangedEvent;

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool SupportingParamWriteAccess { get; }

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool DigiLogLowThreshWriteAccess { get; }

        /// <summary>
        /// Returns a default value to make this instance compatible with IIoPointVM
        /// </summary>
        public bool DigiLogHighThreshWriteAccess { get; }

        /// <summary>
        /// If disposing is false, only the flag is set and the events are left alone.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_dummyConfigChangedEvent.Dispose();
                    m_dummyValueChangedEvent.Dispose();
                    m_dummyOverloadedValueChangedEvent.Dispose();
                    m_dummyHasSupportingParamChangedEvent.Dispose();
                }
                m_disposed = true;
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer, so this call only has an effect if a derived class
            // adds one.
            GC.SuppressFinalize(this);
        }
    }
}
