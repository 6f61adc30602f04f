using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.ViewModel.Units.Conversion {
    /// <summary>
    /// UnitConverter object factory to be used via Composition Root in App.Configuration.
    /// </summary>
    internal interface IUnitConverterFactory {
        /// <summary>
        /// Creates a UnitConverter that uses the cached factoryUnitConversionFactor parameter to calculate
        /// converted values.
        /// </summary>
        /// <typeparam name="T">Numeric data type to convert to/from</typeparam>
        /// <param name="encoderCountParameter">Must be a parameter whose units are Encoder Counts -- other
        /// unit types are ignored.</param>
        IUnitConverter<T> CreateUnitConverter<T>(cliUnitTypes unitType, IParameterBase encoderCountParameter,
            IUnitDisplayStyle unitDisplayStyle) where T : IConvertible;

        /// <summary>
        /// Creates a UnitConverter that uses the cached factoryUnitConversionFactor parameter to calculate
        /// converted values.
        /// </summary>
        /// <typeparam name="T">Numeric data type to convert to/from</typeparam>
        /// <param name="encoderCountParameter">Must be a parameter whose units are Encoder Counts -- other
        /// unit types are ignored.</param>
        IUnitConverter<T> CreateUnitConverter<T>(IUnit unitType, IParameterBase encoderCountParameter,
            IUnitDisplayStyle unitDisplayStyle) where T : IConvertible;
    }
}
