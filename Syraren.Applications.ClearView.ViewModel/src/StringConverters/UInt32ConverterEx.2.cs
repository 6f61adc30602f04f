/*
 * Converts text to uint in the same way as the int converter: it is parsed as a culture-aware
 * double, rounded away from zero and clamped to 0 through uint.MaxValue, and unparseable text goes
 * to the base UInt32Converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel.StringConverters
{
  class UInt32ConverterEx:UInt32Converter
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
          var dvalue = Math.Round(double.Parse(svalue, System.Globalization.NumberStyles.Number, numberFormat), MidpointRounding.AwayFromZero);

          if (dvalue>uint.MaxValue) { return uint.MaxValue; }
          // Negative input never fails: "-3" gives 0, and "-0.4" rounds to zero, which is not
          // below 0, so the cast also gives 0.
          if (dvalue<0) { return (uint)0; }

          return (uint)dvalue;
        }
        catch (System.OverflowException)
        {
          // An overflowing negative string is clamped to 0, the bottom of the uint range.
          if (svalue.StartsWith('-'))
          {
            return (uint)0;
          }
          else
          {
            return uint.MaxValue;
          }
        }
        catch
        { }
      }
      return base.ConvertFrom(context, culture, value);
    }
  }
}
