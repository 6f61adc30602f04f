/*
 * The subscriber side of a weak event: handlers are added and removed here, while only the owner of
 * the WeakEvent behind it raises the event. A handler's parameters may be bases of the event's
 * argument type (e.g. a method taking (object, EventArgs) on an event of a derived EventArgs),
 * which the method-group conversion to the nested EventHandler delegate allows.
 */
namespace Syraren.Utilities.WeakEvents
{
    public interface IWeakEvent<T>
    {
        /// <summary>
        /// The handler signature of the event.
        /// </summary>
        delegate void EventHandler(object sender, T args);

        /// <summary>
        /// True while at least one live handler is subscribed.
        /// </summary>
        bool HasHandlers { get; }

        /// <summary>
        /// Subscribes a handler; the event does not keep the handler's target alive.
        /// </summary>
        void AddHandler(EventHandler handler);

        /// <summary>
        /// Unsubscribes a handler previously added (same target and method).
        /// </summary>
        void RemoveHandler(EventHandler handler);
    }
}
