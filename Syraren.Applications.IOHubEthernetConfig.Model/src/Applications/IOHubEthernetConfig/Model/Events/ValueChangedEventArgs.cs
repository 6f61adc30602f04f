/*
 * Event payload holding a new value and, optionally, the previous one, default(T) if omitted.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Events;

public class ValueChangedEventArgs<T>(T newValue, T? oldValue = default) : EventArgs
{
    public T? OldValue { get; } = oldValue;

    public T NewValue { get; } = newValue;
};
