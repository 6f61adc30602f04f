/*
 * Converts strings to uint leniently. Trimmed input may be hex with a #, 0x or &h prefix, or a
 * decimal number that is rounded half away from zero and clamped to the range 0 to uint.MaxValue.
 * Text that fails to parse falls through to the base converter, and IsValid reports whether
 * conversion throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel.StringConverters
{
   internal class UInt32ConverterEx : UInt32Converter
   {
      public override object ConvertFrom(
          ITypeDescriptorContext context, CultureInfo culture, object value)
      {
         if (value is string str)
         {
            string strTrim = str.Trim();

            if (culture == null)
            {
               culture = CultureInfo.CurrentCulture;
            }

            try
            {
               // An empty string makes this index throw; the catch-all swallows it, and the base
               // converter handles the value.
               if (strTrim[0] == '#')
               {
                  // Hex parsing allows no sign after the prefix stripped here; more than eight
                  // significant digits overflows and maps to uint.MaxValue below.
                  return uint.Parse(strTrim.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
               }
               if
               (
                  strTrim.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                  strTrim.StartsWith("&h", StringComparison.OrdinalIgnoreCase)
               )
               {
                  return uint.Parse(strTrim.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
               }

               // Because TryParse is used, decimal text that does not parse skips the clamping and
               // reaches the base converter instead of throwing here.
               if (double.TryParse(strTrim, System.Globalization.NumberStyles.Number, culture.NumberFormat, out double dValue))
               {
                  // Example: 2.5 becomes 3, -7 is clamped to 0, and 5000000000 is clamped to
                  // uint.MaxValue.
                  dValue = Math.Round(dValue, MidpointRounding.AwayFromZero);
                  if (dValue > uint.MaxValue)
                     return uint.MaxValue;
                  if (dValue < 0)
                     return 0u;
                  return (uint)dValue;
               }
            }
            catch (OverflowException)
            {
               // Overflowing text with a leading negative sign maps to 0; any other overflow maps
               // to uint.MaxValue.
               if (strTrim.StartsWith(culture.NumberFormat.NegativeSign, StringComparison.InvariantCulture))
                  return 0u;
               return uint.MaxValue;
            }
            catch { }
         }
         return base.ConvertFrom(context, culture, value);
      }

      public override bool IsValid(ITypeDescriptorContext context, object value)
      {
         bool isValid = true;
         try
         {
            if (value != null && CanConvertFrom(context, value.GetType()))
            {
               ConvertFrom(context, CultureInfo.CurrentCulture, value);
            }
            else
            {
               isValid = false;
            }
         }
         catch
         {
            isValid = false;
         }
         return isValid;
      }
   }
}
