/*
 * Converts text to double using the given culture, or the current culture when none is given, and
 * turns an overflowing number into double.MinValue or double.MaxValue by its leading minus sign
 * instead of failing; non-string values go to the base DoubleConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel.StringConverters
{
  class DoubleConverterEx:DoubleConverter
  {
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string svalue)
      {
        // Trimming first lets the sign check below find a leading "-" even when the text began
        // with spaces.
        svalue = svalue.Trim();

        if (culture==null)
        {
          culture = CultureInfo.CurrentCulture;
        }

        var numberFormat = culture.GetFormat(typeof(NumberFormatInfo)) as NumberFormatInfo;

        try
        {
          return double.Parse(svalue, System.Globalization.NumberStyles.Number, numberFormat);
        }
        catch (System.OverflowException)
        {
          if (svalue.StartsWith('-'))
          {
            return double.MinValue;
          }
          else
          {
            return double.MaxValue;
          }
        }
      }
      else
      {
        return base.ConvertFrom(context, culture, value);
      }
    }
  }
}
