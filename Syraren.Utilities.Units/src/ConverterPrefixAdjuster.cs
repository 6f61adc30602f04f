namespace Syraren.Utilities.Units
{
    static class ConverterPrefixAdjuster
    {
        /// <summary>
        /// Converts to the base type.
        /// </summary>
        /// <returns>The value applicable when converting a value with the base unit to the non-base type.</returns>
        public static double Adjust(Prefix prefix)
        {
            return prefix == null ? 1 : Prefix.None.Convert(prefix, 1);
        }
    }
}
