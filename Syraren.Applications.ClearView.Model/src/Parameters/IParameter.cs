using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public interface IParameter<T> : IParameterBase
        where T : System.IConvertible, System.IComparable
    {
        T Value { [return: MaybeNull] get; }

        IWeakEvent<ValueChangedEventArgs<T>> MinValueChanged { get; }
        IWeakEvent<ValueChangedEventArgs<T>> MaxValueChanged { get; }

        /// <summary>
        /// Limits on the <see cref="ValueSetRequest"/>.  Defaults to the definition of the
        /// object <see cref="T"/> that defines the parameter.
        /// </summary>
        T MinValue { get; set; }
        T MaxValue { get; set; }

        /// <summary>
        /// When true, uses the set <see cref="MinValue"/> and <see cref="MaxValue"/>.
        /// Must be reset by the client, because it is not reset by reversion.
        /// </summary>
        bool UseMinMax { get; }

        void ValueSetRequest(T value);

        T ValueValidate(T value);
    }
}
