/*
 * Converts values in both directions by returning them unchanged, with one shared instance per
 * type argument; nothing here raises its change event.
 */
using System;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Conversion {

    internal class UnitConverterNoOp<T> : IUnitConverter<T> where T : IConvertible {

        public IWeakEvent<EventArgs> UnitConversionChanged { get; } = new WeakEvent<EventArgs>();

        /// <summary>
        /// Private so that callers use Instance.
        /// </summary>
        private UnitConverterNoOp() {

        }

        public T ToAppUnits(T value) {
            return value;
        }

        public T ToParamUnits(T value)
        {
            return value;
        }

        #region Singleton
        public static UnitConverterNoOp<T> Instance { get; } = new UnitConverterNoOp<T>();

        #endregion

    }
}
