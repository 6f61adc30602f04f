/*
 * Chooses which converter a parameter view model gets. A real UnitConverter is built when a linked
 * parameter is supplied and the unit is known; otherwise the shared no-op converter is returned,
 * so callers always receive an object they can call and subscribe to. The first overload
 * translates a device unit type through UnitMapping before building. The second takes an IUnit
 * that is already resolved and skips that step. The factory keeps no state, so each call to build
 * a converter creates a new subscriber on the display style and the linked parameter.
 */
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Units;

using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.ViewModel.Units.Conversion
{
    /// <summary>
    /// The default UnitConverterFactory
    /// </summary>
    internal class UnitConverterFactoryDefault : IUnitConverterFactory
    {
        /// <summary>
        /// Constructs a UnitConverterFactoryDefault.
        /// </summary>
        public UnitConverterFactoryDefault() { }


        /// <summary>
        /// Creates an IUnitConverter to handle conversion between a unit type used for
        /// display in the application to the unit type that is the base type for the
        /// ParameterVM. A suitable IUnitConverter that accounts for conversion between
        /// native Accelnet units and International System of Units is created and returned
        /// to the caller for doubles of type double.
        /// </summary>
        /// <param name="unitType">
        /// The unit the base parameter uses.
        /// </param>
        /// <param name="encoderCountParam">
        /// The IParameterBase object whose value is the currently encoder count. This is
        /// used for converting between native Accelnet units and International System of
        /// Units.
        /// </param>
        /// <param name="unitDisplayStyle">
        /// The UnitDisplayStyle defining the application display unit to which we need
        /// the value converted.
        /// </param>
        /// <typeparam name="T">
        /// The T is inferred from the type of the value conveyed in the parameter. E.g.
        /// if the value held in the parameter is of type int, then T == int.
        /// </typeparam>
        /// <returns>
        /// An instance of an IUnitConverter that can convert between values of the parameter's unitType
        /// according to the the encoderCountParama and the application's display unit returned from
        /// unitDisplayStyle.
        /// </returns>
        /// <remarks>
        /// Callers should not expect to retain or reuse the IUnitConverter once obtained.
        /// Instead, call back to this factory to construct a new IUnitConverter, if
        /// needed.
        /// </remarks>
        public IUnitConverter<T> CreateUnitConverter<T>(cliUnitTypes unitType, IParameterBase encoderCountParam, IUnitDisplayStyle unitDisplayStyle)
            where T : System.IConvertible
        {
            // With no linked parameter the display shows the raw parameter value unconverted; for
            // example, a stored 4000 is shown as 4000.
            if (encoderCountParam != null)
            {
                // A unit type that UnitMapping cannot translate also drops through to the no-op
                // converter rather than throwing.
                if (UnitMapping.TryMapUnit(unitType, out IUnit? unit))
                {
                    // The UnitConverter constructor subscribes to the display style and the linked
                    // parameter. It throws ArgumentException if the linked parameter's value is
                    // not double, int or uint, and that exception passes straight out of this
                    // factory to the caller.
                    return new UnitConverter<T>(encoderCountParam, unit, unitDisplayStyle);
                }
            }
            // This is returned both for a null linked parameter and for an unmapped unit. It is
            // the same instance for every caller that uses the same T.
            return UnitConverterNoOp<T>.Instance;
        }


        /// <summary>
        /// Creates an IUnitConverter to handle conversion between a unit type used for
        /// display in the application to the unit type that is the base type for the
        /// ParameterVM. A suitable IUnitConverter that accounts for conversion between
        /// native Accelnet units and International System of Units is created and returned
        /// to the caller for doubles of type double.
        /// </summary>
        /// <param name="unit">
        /// The unit the base parameter uses.
        /// </param>
        /// <param name="encoderCountParam">
        /// The IParameterBase object whose value is the currently encoder count. This is
        /// used for converting between native Accelnet units and International System of
        /// Units.
        /// </param>
        /// <param name="unitDisplayStyle">
        /// The UnitDisplayStyle defining the application display unit to which we need
        /// the value converted.
        /// </param>
        /// <typeparam name="T">
        /// The T is inferred from the type of the value conveyed in the parameter. E.g.
        /// if the value held in the parameter is of type int, then T == int.
        /// </typeparam>
        /// <returns>
        /// An instance of an IUnitConverter that can convert between values of the parameter's unitType
        /// according to the the encoderCountParama and the application's display unit returned from
        /// unitDisplayStyle.
        /// </returns>
        /// <remarks>
        /// Callers should not expect to retain or reuse the IUnitConverter once obtained.
        /// Instead, call back to this factory to construct a new IUnitConverter, if
        /// needed.
        /// </remarks>
        public IUnitConverter<T> CreateUnitConverter<T>(IUnit unit, IParameterBase encoderCountParam, IUnitDisplayStyle unitDisplayStyle)
            where T : System.IConvertible
        {
            // There is no mapping step here because the unit arrives resolved, so only a null
            // linked parameter selects the no-op converter.
            if (encoderCountParam != null)
            {
                // Any linked-parameter type check happens inside the constructor, exactly as in
                // the overload above.
                return new UnitConverter<T>(encoderCountParam, unit, unitDisplayStyle);
            }

            return UnitConverterNoOp<T>.Instance;
        }
    }
}
