/*
 * Converts and names the three temperature scales Kelvin, Celsius and Fahrenheit. Convert asks the
 * validator for the target scale and prefix and turns the prefix into a multiplier. It returns the
 * value unchanged for the same scale and otherwise looks up a function in the Conversions table,
 * keyed by the (from, to) pair. The conversions between Fahrenheit and Kelvin pass through
 * Celsius. Equality and names depend only on the wrapped enum value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Temperature : IUnit
    {
        internal enum Units
        {
            Kelvin,
            Fahrenheit,
            Celsius
        }

        /// <summary>
        /// This is the difference between the Kelvin and Celsius zero points; Celsius plus this
        /// value gives Kelvin.
        /// </summary>
        private const double CelsiusOffset = 273.15;

        /// <summary>
        /// Each read creates a new instance, so compare with Equals.
        /// </summary>
        public static Temperature Kelvin => new Temperature(Units.Kelvin);

        public static Temperature Fahrenheit => new Temperature(Units.Fahrenheit);

        public static Temperature Celsius => new Temperature(Units.Celsius);
        
        private readonly Units m_unit;

        internal Temperature(Units units)
        {
            m_unit = units;
        }

        #region IUnit
        /// <summary>
        /// additionalValue has no default here and is not used by any temperature conversion.
        /// </summary>
        public double Convert(
            IUnit to,
            double value,
            double? additionalValue
        ) {
            ConverterArgumentValidator.AssertType(to, out Temperature toTemperature, out Prefix toPrefix);

            var prefixMultiplier = ConverterPrefixAdjuster.Adjust(toPrefix);
            if (m_unit == toTemperature.m_unit)
            {
                return prefixMultiplier * value;
            }

            // The table holds all six ordered pairs of distinct scales, so after the same-scale
            // case above, every pair of the three members is found. The throw below is reached
            // only by enum values outside them.
            if (Conversions.TryGetValue((m_unit, toTemperature.m_unit), out var conversion))
            {
                // The prefix multiplier is applied after the offset is added, e.g. 0 °C to Kelvin
                // gives the multiplier × 273.15.
                return prefixMultiplier * conversion(value);
            }

            throw new NotImplementedException(String.Format("From units: {0}. To units: {1}", m_unit, toTemperature.m_unit));
        }
        #endregion
        
        #region Equality
        public override bool Equals(object? other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(typeof(Units), m_unit);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is Temperature toTemp))
            {
                return false;
            }

            return m_unit == toTemp.m_unit;
        }
        #endregion

        #region Display Names
        private static readonly IReadOnlyDictionary<Units, string> ShortName =
            new Dictionary<Units, string>
            {
                { Units.Kelvin, "K" },
                { Units.Fahrenheit, "°F" },
                { Units.Celsius, "°C" }
            };


        private static readonly IReadOnlyDictionary<Units, string> LongName =
            new Dictionary<Units, string>
            {
                { Units.Kelvin, "Kelvin" },
                { Units.Fahrenheit, "Degrees Fahrenheit" },
                { Units.Celsius, "Degrees Celsius" }
            };
        
        public string ToString(IUnit.NameFormat nameFormat)
        {
            return nameFormat switch
            {
                IUnit.NameFormat.Long => LongName[m_unit],
                IUnit.NameFormat.Short => ShortName[m_unit],
                _ => throw new NotImplementedException()
            };
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
        #endregion
        
        #region Conversions
        private static readonly IReadOnlyDictionary<(Units, Units), Func<double, double>> Conversions =
            new Dictionary<(Units, Units), Func<double, double>>
            {
                {(Units.Celsius, Units.Fahrenheit), CelsiusToFahrenheit},
                {(Units.Celsius, Units.Kelvin), CelsiusToKelvin},
                {(Units.Kelvin, Units.Celsius), KelvinToCelsius},
                {(Units.Kelvin, Units.Fahrenheit), KelvinToFahrenheit},
                {(Units.Fahrenheit, Units.Kelvin), FahrenheitToKelvin},
                {(Units.Fahrenheit, Units.Celsius), FahrenheitToCelsius}
            };

        private static double CelsiusToKelvin(double value)
        {
            return value + CelsiusOffset;
        }

        private static double KelvinToCelsius(double value)
        {
            return value - CelsiusOffset;
        }

        private static double FahrenheitToCelsius(double value)
        {
            // The factor is the reciprocal of the 1.8 in CelsiusToFahrenheit: 212 °F gives (212 −
            // 32) × 0.5556 ≈ 100 °C.
            return (value - 32) * 0.5555555555555556;
        }

        private static double CelsiusToFahrenheit(double value)
        {
            return value * 1.8 + 32;
        }

        /// <summary>
        /// This goes through Celsius: 32 °F becomes 0 °C, then 273.15 K.
        /// </summary>
        private static double FahrenheitToKelvin(double value)
        {
            var celsiusValue = FahrenheitToCelsius(value);
            return CelsiusToKelvin(celsiusValue);
        }

        /// <summary>
        /// This takes the reverse path: 273.15 K becomes 0 °C, then 32 °F.
        /// </summary>
        private static double KelvinToFahrenheit(double value)
        {
            var celsiusValue = KelvinToCelsius(value);
            return CelsiusToFahrenheit(celsiusValue);
        }

        #endregion

        public ITree GenerateTree()
        {
            return new UnitLeaf(this);
        }
    }
}
