/*
 * An event whose subscribers are held weakly. Each handler is kept alive only as long as its
 * target object is alive (a table keyed weakly by the target holds the delegate), so subscribing
 * does not keep a listener from being collected; a handler whose target was collected is dropped
 * from the list on the next pass. Static handlers are held strongly. Handlers run in the order
 * they were added, outside the lock, over a snapshot of the list. InvokeAggregateExceptions runs
 * every handler even when some throw and then throws their exceptions together.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace Syraren.Utilities.WeakEvents
{
    public class WeakEvent<T> : IWeakEvent<T>, IDisposable, IEnumerable<IWeakEvent<T>.EventHandler>
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly List<Entry> m_entries = new List<Entry>();
        private readonly ConditionalWeakTable<object, List<IWeakEvent<T>.EventHandler>> m_keepAlive = new ConditionalWeakTable<object, List<IWeakEvent<T>.EventHandler>>();
        private bool m_disposed;

        #endregion

        #region Properties

        /// <summary>
        /// True while at least one handler with a live target is subscribed.
        /// </summary>
        public bool HasHandlers
        {
            get
            {
                lock (m_lock)
                {
                    Purge();
                    return m_entries.Count > 0;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds each single handler of the (possibly multicast) delegate at the end of the list.
        /// </summary>
        public void AddHandler(IWeakEvent<T>.EventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (m_lock)
            {
                if (m_disposed)
                {
                    return;
                }

                foreach (IWeakEvent<T>.EventHandler single in handler.GetInvocationList())
                {
                    var target = single.Target;
                    if (target == null)
                    {
                        m_entries.Add(new Entry(null, single));
                    }
                    else
                    {
                        m_keepAlive.GetOrCreateValue(target).Add(single);
                        m_entries.Add(new Entry(new WeakReference<IWeakEvent<T>.EventHandler>(single), null));
                    }
                }
            }
        }

        /// <summary>
        /// Collection-initialiser form of AddHandler.
        /// </summary>
        public void Add(IWeakEvent<T>.EventHandler handler) => AddHandler(handler);

        /// <summary>
        /// Removes the most recently added matching handler (same target and method).
        /// </summary>
        public void RemoveHandler(IWeakEvent<T>.EventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (m_lock)
            {
                foreach (IWeakEvent<T>.EventHandler single in handler.GetInvocationList())
                {
                    for (int i = m_entries.Count - 1; i >= 0; i--)
                    {
                        var live = m_entries[i].GetHandler();
                        if (live != null && live.Equals(single))
                        {
                            m_entries.RemoveAt(i);
                            if (single.Target != null && m_keepAlive.TryGetValue(single.Target, out var kept))
                            {
                                kept.Remove(live);
                                if (kept.Count == 0)
                                {
                                    m_keepAlive.Remove(single.Target);
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls every live handler in order; the first exception stops the pass and propagates.
        /// </summary>
        public void Invoke(object sender, T args)
        {
            foreach (var handler in Snapshot())
            {
                handler(sender, args);
            }
        }

        /// <summary>
        /// Calls every live handler in order, even when some throw; afterwards throws an
        /// AggregateException holding all the exceptions raised, if any.
        /// </summary>
        public void InvokeAggregateExceptions(object sender, T args)
        {
            List<Exception> exceptions = null;

            foreach (var handler in Snapshot())
            {
                try
                {
                    handler(sender, args);
                }
                catch (Exception ex)
                {
                    (exceptions ??= new List<Exception>()).Add(ex);
                }
            }

            if (exceptions != null)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Drops every handler; later additions are ignored.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
                m_entries.Clear();
                m_keepAlive.Clear();
            }
            GC.SuppressFinalize(this);
        }

        public IEnumerator<IWeakEvent<T>.EventHandler> GetEnumerator() => ((IEnumerable<IWeakEvent<T>.EventHandler>)Snapshot()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private List<IWeakEvent<T>.EventHandler> Snapshot()
        {
            lock (m_lock)
            {
                var handlers = new List<IWeakEvent<T>.EventHandler>(m_entries.Count);
                for (int i = 0; i < m_entries.Count; i++)
                {
                    var handler = m_entries[i].GetHandler();
                    if (handler == null)
                    {
                        m_entries.RemoveAt(i--);
                    }
                    else
                    {
                        handlers.Add(handler);
                    }
                }
                return handlers;
            }
        }

        private void Purge()
        {
            m_entries.RemoveAll(e => e.GetHandler() == null);
        }

        #endregion

        #region Nested Types

        private readonly struct Entry(WeakReference<IWeakEvent<T>.EventHandler> handler, IWeakEvent<T>.EventHandler staticHandler)
        {
            /// <summary>
            /// The handler, or null once its target has been collected.
            /// </summary>
            public IWeakEvent<T>.EventHandler GetHandler()
            {
                if (staticHandler != null)
                {
                    return staticHandler;
                }
                return handler.TryGetTarget(out var h) ? h : null;
            }
        }

        #endregion
    }
}
