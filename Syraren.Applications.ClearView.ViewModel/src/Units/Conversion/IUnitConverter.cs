using System;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Conversion {
    /// <summary>
    /// Convert a value to/from Encoder Counts (parameter units)
    /// </summary>
    /// <typeparam name="T">data type used for the converted (client) value</typeparam>
    internal interface IUnitConverter<T> where T : IConvertible {
        /// <summary>
        /// Notifies when the conversion factor, and thus the ToClientValue/ToParamValue calculations,
        /// have changed.
        /// </summary>
        public IWeakEvent<EventArgs> UnitConversionChanged { get; }

        /// <summary>Converts from Encoder Counts to the selected Units</summary>
        /// <returns>Converted value.</returns>
        public T ToAppUnits(T value);

        /// <summary>Converts from the selected Units to Encoder Counts</summary>
        /// <returns>Converted value.</returns>
        public T ToParamUnits(T value);
    }
}
