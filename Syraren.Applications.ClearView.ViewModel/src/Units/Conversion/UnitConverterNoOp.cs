/*
 * Leaves values untouched and serves as the fallback converter, so callers can always hold a
 * converter and attach to its change event without checking for null. Each closed type T gets its
 * own single instance through the static property, and the private constructor stops any other
 * instance from being created.
 */
using System;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Events;


namespace Syraren.Applications.ClearView.ViewModel.Units.Conversion
{
    /// <summary>
    /// A null singleton implementation of the IUnitConverter. No conversion performed.
    /// </summary>
    /// <typeparam name="T">
    /// The type value to convert. Convert is a no-op, and simply returns
    /// its input value.
    /// </typeparam>
    internal class UnitConverterNoOp<T> : IUnitConverter<T>
        where T : IConvertible
    {
        /// <summary>
        /// Gets the singleton.
        /// </summary>
        public static UnitConverterNoOp<T> Instance { get; } =
            new UnitConverterNoOp<T>();

        private UnitConverterNoOp()
        {
            // The event exists only so that subscribers have something to attach to. Nothing in
            // this class ever raises it, because an identity conversion never changes.
            UnitConversionChanged = new WeakEvent<EventArgs>();
        }

        /// <summary>
        /// Satisfies the IUnitConverter interface requirement.
        /// </summary>
        public IWeakEvent<EventArgs> UnitConversionChanged { get; }

        /// <summary>
        /// A null conversion. Returns its input value.
        /// </summary>
        /// <param name="value">
        /// The value to convert.
        /// </param>
        /// <returns>
        /// The value after no conversion.
        /// </returns>
        public T ToAppUnits(T value)
        {
            // Both directions return their input, so a round trip through ToAppUnits and
            // ToParamUnits always gives back the same value.
            return value;
        }


        /// <summary>
        /// A null conversion. Returns its input value.
        /// </summary>
        /// <param name="value">
        /// The value to convert.
        /// </param>
        /// <returns>
        /// The value after no conversion.
        /// </returns>
        public T ToParamUnits(T value)
        {
            return value;
        }
    }
}
