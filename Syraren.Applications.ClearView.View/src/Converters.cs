using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syraren.Applications.ClearView.View
{
	public class DoubleDifferenceConditionalConverter : IMultiValueConverter
	{

		private const int MIN_TIMEBASE_WITHOUT_DECIMAL = 100;
		private const string FORMAT_DECIMAL = "{0:#,##0.0}";             //add a decimal value at the end. 
		private const string FORMAT_WHOLE = "{0:#,##0}";                 //no decimal digit


		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				double answer = double.NaN;

				int timebase = System.Convert.ToInt32(values[0]);

				//start i at 1 for our first number
				for (int i = 1; i < values.Length; i++)
				{
					var param = System.Convert.ToDouble(values[i]);

					if (double.IsNaN(param))
						return "N/A";

					if (double.IsNaN(answer))
						answer = param;
					else
						answer -= param;
				}

				return string.Format(timebase < MIN_TIMEBASE_WITHOUT_DECIMAL ? FORMAT_DECIMAL : FORMAT_WHOLE, answer);

			}
			catch (Exception ex)
			{
				return "N/A";
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("DoubleDifferenceConditionalConverter is a OneWay converter.");
		}


	}

	public class DoubleDifferenceSigFigConverter : IMultiValueConverter
	{
		private const int SIGNIFICANT_DIGITS = 3;
		private const int TOTAL_SCOPE_DIVISIONS = 8;
		private const int FRACTIONAL_DIGITS = 4;
		
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				double answer = double.NaN;
				int usedCount = 0;
				foreach(object value in values)
				{
					if (value is double && usedCount <= 1)
					{
						usedCount++;
						var param = System.Convert.ToDouble(value);

						if (double.IsNaN(param) || values.Length < 4)
							return "N/A";

						if (double.IsNaN(answer))
							answer = SetSigFigs(param, System.Convert.ToDouble(values[3]), SIGNIFICANT_DIGITS);
						else
							answer -= SetSigFigs(param, System.Convert.ToDouble(values[3]), SIGNIFICANT_DIGITS);
					}
				}

				if (values.Length > 2)
				{
					if (!(values[2] is string))
						return "N/A";

					return string.Format((string)values[2], answer);
				}
				else
				{
					return answer.ToString();
				}
			}
			catch (Exception ex)
			{
				return "N/A";
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("DoubleDifferenceConverter is a OneWay converter.");
		}

		/// <summary>
		/// Rounds to the number of significant digits desired, based on the value and range.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="range"></param>
		/// <param name="digits"></param>
		/// <returns></returns>
		public double SetSigFigs(double value, double range, int digits)
		{
			//Zero has a problem with Log10. Just return 0, there's no need to estimate the other digits.
			if (value == 0)
				return 0;

			//the range is variable on the scope via timebase.
			int positionsOfDigits = (int)Math.Round(Math.Log10(range * System.Convert.ToDouble(TOTAL_SCOPE_DIVISIONS)), FRACTIONAL_DIGITS) + 1 - digits;
			return Math.Round(Math.Round(value / Math.Pow(10, positionsOfDigits)) * Math.Pow(10, positionsOfDigits), Math.Max(0, Math.Min(15, -positionsOfDigits)));
		}


	}

	public class EnumToBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
		object parameter, System.Globalization.CultureInfo culture)
		{
			// Get the type code of the parameter
			var parameterTypeCode = Type.GetTypeCode(parameter.GetType());

			// Convert our parameter and value to the parameter's type code
			var convertedParameter = System.Convert.ChangeType(parameter, parameterTypeCode);
			var convertedValue = System.Convert.ChangeType(value, parameterTypeCode);

			// Return true if both converted values are equal.
			return convertedValue.Equals(convertedParameter);

		}

		public object ConvertBack(object value, Type targetType,
		object parameter, System.Globalization.CultureInfo culture)
		{
			if (!value.Equals(true))
				return Binding.DoNothing;
			else
				return System.Convert.ChangeType(parameter, targetType);
		}
	}

	public class MonVarConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value.GetType() != typeof(ViewModel.Scope.ScopeVariableInfo))
				return string.Empty;
			
			var svi = (ViewModel.Scope.ScopeVariableInfo)value;

			StringBuilder groupHeader = new StringBuilder();

			groupHeader.Append(svi.Description);

			if (svi.Hotkey != null)
			{
				groupHeader.Append(" [");

				if (parameter != null)
					groupHeader.Append(parameter);

				groupHeader.Append(svi.Hotkey);

				groupHeader.Append("]");
			}

			return groupHeader.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException(GetType().Name + " is a OneWay converter.");
		}
	}

	internal class RoundingConditionalConverter : IMultiValueConverter
	{
		private const int MIN_TIMEBASE_WITHOUT_DECIMAL = 100;
		private const string FORMAT_DECIMAL = "{0:#,##0.0}";             //add a decimal value at the end. 
		private const string FORMAT_WHOLE = "{0:#,##0}";                 //no decimal digit
		private const int MAX_TIME = 40000;
		private const int MIN_TIME = -40000;

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double doubleParameter = 0;
			int timebase = 0;

			try
			{
				doubleParameter = System.Convert.ToDouble(values[0]);
				timebase = System.Convert.ToInt32(values[1]);
			}
			catch (Exception ex)
			{
			}

			return string.Format(timebase < MIN_TIMEBASE_WITHOUT_DECIMAL ? FORMAT_DECIMAL : FORMAT_WHOLE, doubleParameter);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			double doubleValue = 0;

			try
			{
				//this will parse the 400000 or 4000.0 strings that can come in.
				doubleValue = System.Convert.ToDouble(value);
				doubleValue = Math.Clamp(doubleValue, MIN_TIME, MAX_TIME);
			}
			catch (FormatException fe)
			{
				doubleValue = 0;
			}
			catch (OverflowException ofe)
			{
				doubleValue = ((String)value).StartsWith('-') ? MIN_TIME : MAX_TIME;
			}
			catch (Exception ex)
			{ }

			return new object[] { doubleValue };
		}
	}

	public class SigFigFormatConverter : IMultiValueConverter
	{
		//Takes values (value being read, format to place it into, range it's being read in)

		private const int SIGNIFICANT_DIGITS = 3;
		private const int TOTAL_SCOPE_DIVISIONS = 8;
		//we pair this with sigfigs to help get the decimal placement correct.
		private const int FRACTIONAL_DIGITS = 4;

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double doubleMonitorValue = double.NaN;

			try
			{
				doubleMonitorValue = System.Convert.ToDouble(values[0]);
			}
			catch(Exception ex)
			{ }

			if (double.IsNaN(doubleMonitorValue) || values[1] == null || values.Length < 3 || !(values[1] is string))
				return "N/A";

			double sigFigItem;
			try
			{
				sigFigItem = SetSigFigs(doubleMonitorValue, System.Convert.ToDouble(values[2]), SIGNIFICANT_DIGITS);
			}
			catch(Exception ex)
			{
				return "N/A";
			}

			return string.Format((string)values[1], sigFigItem);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException(GetType().Name + " is a OneWay converter.");
		}

		/// <summary>
		/// Rounds to the number of significant digits desired, based on the value and range.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="range"></param>
		/// <param name="digits"></param>
		/// <returns></returns>
		public double SetSigFigs(double value, double range, int digits)
		{
			//Zero has a problem with Log10. Just return 0, there's no need to estimate the other digits.
			if (value == 0)
				return 0;

			//the range is variable on the scope via timebase.
			int positionsOfDigits = (int)Math.Round(Math.Log10(range * System.Convert.ToDouble(TOTAL_SCOPE_DIVISIONS)), FRACTIONAL_DIGITS) + 1 - digits;
			return Math.Round(Math.Round(value / Math.Pow(10, positionsOfDigits)) * Math.Pow(10, positionsOfDigits), Math.Max(0, Math.Min(15, -positionsOfDigits)));
		}
	}

	internal class TextAtValueConverter : IMultiValueConverter
	{
		private string m_maxValue = "";

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values.Length < 2 || !(values[0] is string value) || !(values[1] is string max) || string.IsNullOrEmpty(value) || string.IsNullOrEmpty(max))
				return "N/A";
			
			m_maxValue = max;

			//if the passed string value matches the max value's string value, we have to
			//return the string in parameter.
			if (value.Equals(m_maxValue))
				return parameter;
			else
				return value;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			//our return value is the string of the max value in the field, unless it's unacceptable, then do "N/A"
			object[] converted = new object[] { "N/A" };

			if (value is string text && parameter is string param && !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(param))
			{
				//return the max value string.
				converted[0] = text.Equals(param) ? m_maxValue : text;
			}
            return converted;
		}
	}
}
