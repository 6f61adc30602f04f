using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    public interface IEcParameter<T> : IEcParameterBase, IParameter<T>
        where T : System.IConvertible, System.IComparable
    {
        /// <summary>
        /// Converts the raw bytes to one or more representations of T
        /// </summary>
        /// <remarks>
        /// Follows ClearView format if <see cref="IEcParameterBase.Description"/> and <see cref="IEcParameterBase.Index"/>:<see cref="IEcParameterBase.SubIndex"/> match
        /// a special formatting case
        /// </remarks>
        T Value
        { [return: MaybeNull] get; }
        void ValueSetRequest(T value);

        IWeakEvent<ValueChangedEventArgs<T>> MinValueChanged { get; }
        T MinValue { get; set; }
        IWeakEvent<ValueChangedEventArgs<T>> MaxValueChanged { get; }
        T MaxValue { get; set; }
        bool UseMinMax { get; }

        T ValueValidate(T value);

        string ConvertFormattedValueToHex(string value);
        string ConvertHexToFormattedValue(string value);
    }
}
