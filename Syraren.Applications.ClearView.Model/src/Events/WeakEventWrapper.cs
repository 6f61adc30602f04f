/*
 * Wraps a WeakEvent and tells an optional callback when the subscriber list becomes non-empty or
 * empty. AddHandler and RemoveHandler read HasHandlers before and after changing the list, so the
 * callback runs once per transition, with true or false, rather than on every subscription. Invoke
 * is internal, so only this assembly raises the event, and the finalizer disposes the wrapped
 * event.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Events
{
    internal class WeakEventWrapper<T> : IWeakEvent<T>
    {
        private readonly WeakEvent<T> m_baseEvent = new WeakEvent<T>();

        public WeakEventWrapper(HasHandlersChanged callback = null)
        {
            Callback = callback;
        }

        ~WeakEventWrapper()
        {
            m_baseEvent.Dispose();
        }

        public bool HasHandlers => m_baseEvent.HasHandlers;

        public HasHandlersChanged Callback { get; set; }

        public void AddHandler(IWeakEvent<T>.EventHandler handler)
        {
            var hadHandlers = HasHandlers;
            m_baseEvent.AddHandler(handler);

            if (!hadHandlers)
            {
                Callback?.Invoke(true);
            }
        }

        public void RemoveHandler(IWeakEvent<T>.EventHandler handler)
        {
            var hadHandlers = HasHandlers;
            m_baseEvent.RemoveHandler(handler);

            if (hadHandlers && !HasHandlers)
            {
                Callback?.Invoke(false);
            }
        }

        internal void Invoke(object sender, T args)
        {
            m_baseEvent.Invoke(sender, args);
        }

        public delegate void HasHandlersChanged(bool hasHandlers);
    }
}
