/*
 * Converts text to int by parsing it as a culture-aware double, rounding it and clamping it to the
 * int range; text that cannot be parsed falls through to the base Int32Converter along with
 * non-string values.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel.StringConverters
{
  class Int32ConverterEx:Int32Converter
  {
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string svalue)
      {
        svalue = svalue.Trim();

        if (culture==null)
        {
          culture = CultureInfo.CurrentCulture;
        }

        var numberFormat = culture.GetFormat(typeof(NumberFormatInfo)) as NumberFormatInfo;

        try
        {
          // Rounding away from zero turns "2.5" into 3 and "-2.5" into -3; NumberStyles.Number
          // allows group separators and a decimal point but no exponent.
          var dvalue = Math.Round(double.Parse(svalue, System.Globalization.NumberStyles.Number, numberFormat),MidpointRounding.AwayFromZero);

          // Out-of-range values are clamped rather than rejected, so "5000000000" gives
          // int.MaxValue.
          if (dvalue>int.MaxValue) { return int.MaxValue; }
          if (dvalue<int.MinValue) { return int.MinValue; }

          return (int)dvalue;
        }
        catch (System.OverflowException)
        {
          if (svalue.StartsWith('-'))
          {
            return int.MinValue;
          }
          else
          {
            return int.MaxValue;
          }
        }
        catch
        { }
      }
      return base.ConvertFrom(context, culture, value);
    }
  }
}
