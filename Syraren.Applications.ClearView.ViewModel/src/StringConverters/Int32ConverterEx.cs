/*
 * Converts strings to int leniently. Trimmed input may be hex with a #, 0x or &h prefix, or a
 * decimal number that is rounded half away from zero and clamped to the int range. Parse failures
 * other than overflow fall back to the base converter, and IsValid reports whether conversion
 * throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel.StringConverters
{
   internal class Int32ConverterEx : Int32Converter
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
               // An empty string makes this index throw; the catch-all below swallows it, and the
               // base converter gets the input.
               if (strTrim[0] == '#')
               {
                  // Hex text is read as a 32-bit pattern, so #FF gives 255 and #FFFFFFFF gives -1;
                  // more than eight significant digits overflows.
                  return int.Parse(strTrim.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
               }
               if
               (
                  strTrim.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                  strTrim.StartsWith("&h", StringComparison.OrdinalIgnoreCase)
               )
               {
                  return int.Parse(strTrim.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
               }

               // Example: 2.5 rounds to 3 and -2.5 rounds to -3; 3000000000 is above int.MaxValue,
               // so int.MaxValue is returned.
               double dValue = Math.Round(double.Parse(strTrim, System.Globalization.NumberStyles.Number, culture.NumberFormat), MidpointRounding.AwayFromZero);
               if (dValue > int.MaxValue)
                  return int.MaxValue;
               if (dValue < int.MinValue)
                  return int.MinValue;
               return (int)dValue;
            }
            catch (OverflowException)
            {
               // Overflow is mapped by the text's leading negative sign; hex overflow never has
               // one, so it returns int.MaxValue.
               if (strTrim.StartsWith(culture.NumberFormat.NegativeSign, StringComparison.InvariantCulture))
                  return int.MinValue;
               return int.MaxValue;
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
