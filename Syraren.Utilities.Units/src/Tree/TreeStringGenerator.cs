/*
 * Turns a unit expression tree into a display string. A visitor first flattens the tree into a
 * collection of units with integer powers. The items are then split by the sign of their power,
 * and denominator items are cloned with the power negated so it is positive. Each side is rendered
 * as names followed by superscript exponents, and the two sides are joined with a slash.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Syraren.Utilities.Units.Tree
{
    internal class TreeStringGenerator : ITreeStringGenerator
    {
        private const string UnitDivisor = "/";
        private const string EmptyNumeratorString = "1";
        
        /// <summary>
        /// The list is indexed by power, and the entry for 1 is empty so first powers print with no
        /// exponent.
        /// </summary>
        private static readonly List<string> SuperScripts = new List<string>()
            {"⁰", "", "²", "³", "⁴", "⁵", "⁶", "⁷", "⁸", "⁹"};

        public string Generate(
            ITree tree,
            IUnit.NameFormat nameFormat
        ) {
            var visitor = new VisitorCollectionCreator();
            visitor.Visit(tree);

            return Generate(visitor.UnitCollection, nameFormat);
        }

        internal string Generate(
            IUnitCollection itemCollection,
            IUnit.NameFormat nameFormat
        ) {
            SeparateIntoNumeratorAndDenominator(itemCollection.Items, out var numeratorItems, out var denominatorItems);

            return CreateDisplayString(numeratorItems, denominatorItems, nameFormat);
        }
        
        internal void SeparateIntoNumeratorAndDenominator(
            IEnumerable<UnitCollectionItem> items,
            out List<UnitCollectionItem> numerator,
            out List<UnitCollectionItem> denominator
        ){
            numerator = new List<UnitCollectionItem>();
            denominator = new List<UnitCollectionItem>();

            foreach (var item in items)
            {
                // Power 0 goes to the numerator too, where AddPowerToValue renders it as nothing.
                if (item.Power >= 0)
                {
                    // Items are cloned so the collection's own items are not changed; the
                    // denominator clones are inverted, e.g. power −2 becomes 2.
                    numerator.Add(item.Clone());
                }
                else
                {
                    denominator.Add(item.CloneInvert());
                }
            }
        }

        internal string CreateDisplayString(
            List<UnitCollectionItem> numerator,
            List<UnitCollectionItem> denominator,
            IUnit.NameFormat nameFormat
        ) {
            var numeratorBuilder = new StringBuilder();
            foreach (var item in numerator)
            {
                BuildString(ref numeratorBuilder, item, nameFormat);
            }

            var denominatorBuilder = new StringBuilder();
            foreach (var item in denominator)
            {
                BuildString(ref denominatorBuilder, item, nameFormat);
            }

            var compiledBuilder = new StringBuilder();
            var hasNumeratorValue = numeratorBuilder.Length > 0;
            var hasDenominatorValue = denominatorBuilder.Length > 0;
            // Example: unit A with power 1 and B with −2 give "A/B²". B alone gives "1/B²", and no
            // items at all give an empty string.
            if (hasNumeratorValue && hasDenominatorValue)
            {
                compiledBuilder.Append(numeratorBuilder);
                compiledBuilder.Append(UnitDivisor);
                compiledBuilder.Append(denominatorBuilder);
            }
            else if (hasNumeratorValue && !hasDenominatorValue)
            {
                compiledBuilder.Append(numeratorBuilder);
            }
            else if (!hasNumeratorValue && hasDenominatorValue)
            {
                compiledBuilder.Append(EmptyNumeratorString);
                compiledBuilder.Append(UnitDivisor);
                compiledBuilder.Append(denominatorBuilder);
            }

            return compiledBuilder.ToString();
        }

        private static void BuildString(
            ref StringBuilder stringBuilder,
            UnitCollectionItem item,
            IUnit.NameFormat nameFormat
        ) {
            // Factors are appended with no separator between them.
            stringBuilder.Append(AddPowerToValue(item.Value.ToString(nameFormat), item.Power));
        }
        
        internal static string AddPowerToValue(string value, int power)
        {
            // Only single-digit superscripts exist in the table, so powers above 9 throw. Negative
            // powers cannot be rendered either, which is why denominator items are inverted first.
            if (power < 0 || power > 9)
            {
                throw new IndexOutOfRangeException("Power must be in [0,9]");
            }
            
            // A blank name, such as the None prefix's empty name, renders as nothing, so that
            // prefix adds no text.
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            if (power == 0)
            {
                return string.Empty;
            }

            return value + SuperScripts[power];
        }
    }
}
