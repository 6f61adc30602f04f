/*
 * Pairs a metric prefix with another unit so that, for example, kilo counts per second behaves as
 * one unit. Convert multiplies the prefix ratio by the inner unit's own conversion. Equality
 * treats a None prefix as if the wrapper were absent. The display name comes from a multiplication
 * tree of the prefix leaf and the inner unit's tree, rendered by TreeStringGenerator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class PrefixedUnit : IUnit
    {
        public Prefix Prefix { get; }
        public IUnit Unit { get; }

        /// <summary>
        /// A null prefix becomes None, and an inner PrefixedUnit with a None prefix is unwrapped
        /// one level so None wrappers do not nest; a null unit throws ArgumentNullException.
        /// </summary>
        public PrefixedUnit(Prefix prefix, IUnit unit)
        {
            Prefix = prefix ?? Prefix.None;

            if (unit is PrefixedUnit prefixedUnit && prefixedUnit.Prefix.Equals(Prefix.None))
            {
                unit = prefixedUnit.Unit;
            }

            Unit = unit ?? throw new ArgumentNullException(nameof(unit));
        }
        
        /// <summary>
        /// Unlike the two-argument constructor, this keeps a PrefixedUnit argument as it is.
        /// </summary>
        public PrefixedUnit(IUnit unit)
        {
            Prefix = Prefix.None;

            Unit = unit ?? throw new ArgumentNullException(nameof(unit));
        }

        #region IUnit
        public double Convert(
            IUnit to, 
            double value, 
            double? additionalValue = null
        ) {
            double prefixMultiplier, unitMultiplier;
            // When the target is also prefixed, its prefix and inner unit are matched separately.
            // Otherwise the target counts as unprefixed, so kilo to a bare unit gives 1000 times
            // the inner conversion.
            if (to is PrefixedUnit toPrefixedUnit)
            {
                prefixMultiplier = Prefix.Convert(toPrefixedUnit.Prefix, 1);
                unitMultiplier = Unit.Convert(toPrefixedUnit.Unit, value, additionalValue);
            }
            else
            {
                prefixMultiplier = Prefix.Convert(Prefix.None, 1);
                unitMultiplier = Unit.Convert(to, value, additionalValue);
            }

            return prefixMultiplier * unitMultiplier;
        }
        #endregion
        
        #region Equality
        public override bool Equals(object? other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // Returning the inner unit's hash for a None prefix keeps hashing consistent with
            // Equals, which then matches the bare unit.
            if (Prefix.Equals(Prefix.None))
            {
                return Unit.GetHashCode();
            }

            return HashCode.Combine(Prefix, Unit);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (other == null)
            {
                return false;
            }

            if (other is PrefixedUnit prefixedUnit)
            {
                return Prefix.Equals(prefixedUnit.Prefix) && Unit.Equals(prefixedUnit.Unit);
            }
            
            if (Prefix.Equals(Prefix.None))
            {
                return Unit.Equals(other);
            }

            return false;
        }
        #endregion

        #region Display Names
        public ITree GenerateTree()
        {
            return new UnitMultiplication(Prefix.GenerateTree(), Unit.GenerateTree());
        }

        public string ToString(IUnit.NameFormat nameFormat = IUnit.NameFormat.Long)
        {
            return new TreeStringGenerator().Generate(GenerateTree(), nameFormat);
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
        #endregion
    }
}
