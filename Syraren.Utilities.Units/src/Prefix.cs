/*
 * Represents the metric prefixes from yocto to yotta as a unit that can be converted, compared and
 * named. Each instance wraps one value of the nested enum, whose numbers are the base-10 exponents
 * of the prefix. Convert looks up the matching factors in the Scale table and divides one by the
 * other, while ToString reads the short or long name tables. Equality and hashing depend only on
 * the wrapped enum value. GenerateTree exposes the prefix as a single leaf so it can be rendered
 * next to the unit it scales.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Prefix : IUnit
    {
        #region Instances
        /// <summary>
        /// Every read of these properties creates a new object, so prefixes must be compared with
        /// Equals, not by reference.
        /// </summary>
        public static Prefix Yocto => new Prefix(Units.Yocto);
        public static Prefix Zepto => new Prefix(Units.Zepto);
        public static Prefix Atto => new Prefix(Units.Atto);
        public static Prefix Femto => new Prefix(Units.Femto);
        public static Prefix Pico => new Prefix(Units.Pico);
        public static Prefix Nano => new Prefix(Units.Nano);
        public static Prefix Micro => new Prefix(Units.Micro);
        public static Prefix Milli => new Prefix(Units.Milli);
        public static Prefix Centi => new Prefix(Units.Centi);
        public static Prefix Deci => new Prefix(Units.Deci);
        public static Prefix None => new Prefix(Units.None);
        public static Prefix Deca => new Prefix(Units.Deca);
        public static Prefix Hecto => new Prefix(Units.Hecto);
        public static Prefix Kilo => new Prefix(Units.Kilo);
        public static Prefix Mega => new Prefix(Units.Mega);
        public static Prefix Giga => new Prefix(Units.Giga);
        public static Prefix Tera => new Prefix(Units.Tera);
        public static Prefix Peta => new Prefix(Units.Peta);
        public static Prefix Exa => new Prefix(Units.Exa);
        public static Prefix Zetta => new Prefix(Units.Zetta);
        public static Prefix Yotta => new Prefix(Units.Yotta);
        #endregion
        
        #region Internal
        /// <summary>
        /// Each member's number is the power of ten of its prefix, e.g. Kilo = 3 for 10³; the Scale
        /// table repeats these factors as doubles.
        /// </summary>
        internal enum Units
        {
            Yocto = -24,
            Zepto = -21,
            Atto = -18,
            Femto = -15,
            Pico = -12,
            Nano = -9,
            Micro = -6,
            Milli = -3,
            Centi = -2,
            Deci = -1,
            None = 0,
            Deca = 1,
            Hecto = 2,
            Kilo = 3,
            Mega = 6,
            Giga = 9,
            Tera = 12,
            Peta = 15,
            Exa = 18,
            Zetta = 21,
            Yotta = 24,
        }
        #endregion
        
        private readonly Units m_unit;

        internal Prefix(Units units)
        {
            m_unit = units;
        }
        
        #region IUnit
        /// <summary>
        /// Returns value re-expressed in the target prefix by multiplying by this prefix's factor
        /// and dividing by the target's; additionalValue is ignored. Example: 3 in Kilo to Milli
        /// gives 3 × 1000 / 0.001 = 3,000,000.
        /// </summary>
        public double Convert(
            IUnit to,
            double value,
            double? additionalValue = null
        ) {
            // The validator hands back the target as a Prefix; its second output is not needed
            // here.
            ConverterArgumentValidator.AssertType(to, out Prefix toPrefix, out _);

            // When the prefixes match, the table lookups are skipped and the input comes back
            // unchanged, with no rounding from the multiply and divide.
            if (m_unit == toPrefix.m_unit)
            {
                return value;
            }

            return value * Scale[m_unit] / Scale[toPrefix.m_unit];
        }
        #endregion
        
        public override bool Equals(object? other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // Mixing in the nested enum's type keeps Prefix hashes apart from those of other unit
            // classes whose enums share the same underlying numbers.
            return HashCode.Combine(typeof(Units), m_unit);
        }
        
        /// <summary>
        /// Only another Prefix with the same enum value is equal; null or any other unit type
        /// returns false.
        /// </summary>
        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is Prefix toPrefix))
            {
                return false;
            }

            return m_unit == toPrefix.m_unit;
        }
        
        /// <summary>
        /// Names come from the tables below. None maps to an empty string in both formats, and a
        /// format other than Long or Short throws NotImplementedException.
        /// </summary>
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

        #region Conversion Tables
        /// <summary>
        /// Short symbols are keyed by every enum member, so lookups in ToString cannot miss.
        /// </summary>
        private static readonly IReadOnlyDictionary<Units, string> ShortName =
            new Dictionary<Units, string>
        {
            { Units.Yocto , "y" },
            { Units.Zepto , "z" },
            { Units.Atto  , "a" },
            { Units.Femto , "f" },
            { Units.Pico  , "p" },
            { Units.Nano  , "n" },
            { Units.Micro , "µ" },
            { Units.Milli , "m" },
            { Units.Centi , "c" },
            { Units.Deci  , "d" },
            { Units.None  , "" },
            { Units.Deca  , "da" },
            { Units.Hecto , "h" },
            { Units.Kilo  , "k" },
            { Units.Mega  , "M" },
            { Units.Giga  , "G" },
            { Units.Tera  , "T" },
            { Units.Peta  , "P" },
            { Units.Exa   , "E" },
            { Units.Zetta , "Z" },
            { Units.Yotta , "Y" }
        };

        private static readonly IReadOnlyDictionary<Units, string> LongName =
            new Dictionary<Units, string>
            {
                { Units.Yocto, "Yocto" },
                { Units.Zepto, "Zepto" },
                { Units.Atto, "Atto" },
                { Units.Femto, "Femto" },
                { Units.Pico, "Pico" },
                { Units.Nano, "Nano" },
                { Units.Micro, "Micro" },
                { Units.Milli, "Milli" },
                { Units.Centi, "Centi" },
                { Units.Deci, "Deci" },
                { Units.None, "" },
                { Units.Deca, "Deca" },
                { Units.Hecto, "Hecto" },
                { Units.Kilo, "Kilo" },
                { Units.Mega, "Mega" },
                { Units.Giga, "Giga" },
                { Units.Tera, "Tera" },
                { Units.Peta, "Peta" },
                { Units.Exa, "Exa" },
                { Units.Zetta, "Zetta" },
                { Units.Yotta, "Yotta" }
            };

        /// <summary>
        /// Holds the factor of each prefix relative to no prefix, equal to ten raised to the enum
        /// value; Convert divides two entries to get the ratio between prefixes.
        /// </summary>
        private static readonly Dictionary<Units, double> Scale = new Dictionary<Units, double>()
        {
            { Units.Yocto, 1e-24 },
            { Units.Zepto, 1e-21 },
            { Units.Atto, 1e-18 },
            { Units.Femto, 1e-15 },
            { Units.Pico, 1e-12 },
            { Units.Nano, 1e-9 },
            { Units.Micro, 1e-6 },
            { Units.Milli, 1e-3 },
            { Units.Centi, 1e-2 },
            { Units.Deci, 1e-1 },
            { Units.None, 1 },
            { Units.Deca, 10 },
            { Units.Hecto, 100 },
            { Units.Kilo, 1000 },
            { Units.Mega, 1e6 },
            { Units.Giga, 1e9 },
            { Units.Tera, 1e12 },
            { Units.Peta, 1e15 },
            { Units.Exa, 1e18 },
            { Units.Zetta, 1e21 },
            { Units.Yotta, 1e24 }
        };
        #endregion
        
        /// <summary>
        /// A prefix renders as one leaf holding this instance.
        /// </summary>
        public ITree GenerateTree()
        {
            return new UnitLeaf(this);
        }
    }
}
