/*
 * Extends the framework double converter. String input is trimmed and parsed as a plain number in
 * the given culture, or the current culture when none is given, and an overflow is mapped by its
 * leading sign to double.MinValue or double.MaxValue. Input that is not a string goes to the base
 * converter, and IsValid reports whether that conversion succeeds.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel.StringConverters
{
   internal class DoubleConverterEx : DoubleConverter
   {
      public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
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
               // NumberStyles.Number allows a sign, a decimal point and thousands separators but
               // no exponent; a FormatException is not caught here.
               return double.Parse(strTrim, System.Globalization.NumberStyles.Number, culture.NumberFormat);
            }
            catch (OverflowException)
            {
               if (strTrim.StartsWith(culture.NumberFormat.NegativeSign, StringComparison.InvariantCulture))
                  return double.MinValue;
               return double.MaxValue;
            }
         }
         return base.ConvertFrom(context, culture, value);
      }

      public override bool IsValid(ITypeDescriptorContext context, object value)
      {
         bool isValid = true;
         try
         {
            // A value is valid when the conversion runs without throwing; null or an unsupported
            // source type is invalid.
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
