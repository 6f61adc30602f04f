/*
 * Decides which parameters show OFF instead of a number, and which number OFF stands for.
 * OffFormat returns a formatter for keys in either set, or null so that NodeParameterVM falls back
 * to a plain formatter. GetDefaultOffValue gives the text that NodeParameterVM.GetAsT parses when
 * the user types OFF.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Syraren.Applications.ClearView.Model;
using Syraren.Utilities.Units;

#nullable enable
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
	internal static class OffDisplayParams
	{
		internal delegate string OffValueFormatter<T>(T value) where T : IConvertible, IComparable;

		/// <summary>
		/// Keys that are disabled by a value of exactly zero; typing OFF for them writes 0.
		/// </summary>
		static readonly HashSet<sFndCLIWrapper.ParameterKeys> OffWhenZero = 
			new() { 
				sFndCLIWrapper.ParameterKeys.HOMING_FINAL_MIN_VELOCITY_1,
				sFndCLIWrapper.ParameterKeys.HOMING_POST_LATCH_DISTANCE_1,
				sFndCLIWrapper.ParameterKeys.HOMING_PRE_LATCH_DISTANCE_LIMIT_1,
				sFndCLIWrapper.ParameterKeys.MOVE_HMM_INDEX_DISTANCE_1,
				sFndCLIWrapper.ParameterKeys.MOVE_HMM_INDEX_DISTANCE_2,
				sFndCLIWrapper.ParameterKeys.MOVE_HMM_INDEX_DISTANCE_3,
				sFndCLIWrapper.ParameterKeys.MOVE_HMM_INDEX_DISTANCE_4,
				sFndCLIWrapper.ParameterKeys.PWM_FREQ_HZ_1,
				sFndCLIWrapper.ParameterKeys.PWM_FREQ_HZ_2,
				sFndCLIWrapper.ParameterKeys.SENSOR_LOAD_LIMIT_THRESHOLD_1,
				sFndCLIWrapper.ParameterKeys.SENSOR_LOAD_LIMIT_THRESHOLD_2,
				sFndCLIWrapper.ParameterKeys.VelocityLimit,
				sFndCLIWrapper.ParameterKeys.HARDWARE_TIMEOUT,
				sFndCLIWrapper.ParameterKeys.HOMING_FINAL_MIN_VELOCITY_2,
				sFndCLIWrapper.ParameterKeys.HOMING_POST_LATCH_DISTANCE_2,
				sFndCLIWrapper.ParameterKeys.HOMING_PRE_LATCH_DISTANCE_LIMIT_2,
				sFndCLIWrapper.ParameterKeys.SENSOR_TEACH_ACCEL_LIM,
				sFndCLIWrapper.ParameterKeys.SENSOR_TEACH_JERK_LIM,
				sFndCLIWrapper.ParameterKeys.SENSOR_TEACH_VEL_LIM,
				sFndCLIWrapper.ParameterKeys.MOVE_JRK_LIMIT,
				sFndCLIWrapper.ParameterKeys.SENSOR_TEACH_DISTANCE_LIMIT,
				sFndCLIWrapper.ParameterKeys.DecelLimit,
				sFndCLIWrapper.ParameterKeys.MOVE_HMM_INDEX_DISTANCE_5,
				sFndCLIWrapper.ParameterKeys.VelocityLimit,
				sFndCLIWrapper.ParameterKeys.AccelLimit,
				sFndCLIWrapper.ParameterKeys.MOVE_VEL_LIMIT_2
			};

		/// <summary>
		/// Keys that are disabled by any negative value; typing OFF for them writes -1.
		/// </summary>
		static readonly HashSet<sFndCLIWrapper.ParameterKeys> OffWhenNeg = 
			new() { 
				sFndCLIWrapper.ParameterKeys.HOMING_COB_LIMIT_X,
				sFndCLIWrapper.ParameterKeys.HomingOffset
			};

		internal static OffValueFormatter<T>? OffFormat<T>(sFndCLIWrapper.ParameterKeys key, string? formatString) where T : IConvertible, IComparable
		{
			// Zero is converted to T before comparing, because CompareTo on a boxed IComparable
			// requires the same type. For example, an OffWhenZero key with "{0:N2}" in an English
			// culture prints 0 as OFF and 1.5 as 1.50.
			if (OffWhenZero.Contains(key))
				return v => v.CompareTo(Convert.ChangeType(0, typeof(T), CultureInfo.CurrentCulture)) == 0 ? "OFF" : String.Format(CultureInfo.CurrentCulture, formatString ?? "{0}", v);
			else if (OffWhenNeg.Contains(key))
				return v => v.CompareTo(Convert.ChangeType(0, typeof(T), CultureInfo.CurrentCulture)) < 0 ? "OFF" : String.Format(CultureInfo.CurrentCulture, formatString ?? "{0}", v);
			else
				return null;
		}

		internal static string? GetDefaultOffValue(sFndCLIWrapper.ParameterKeys key)
		{
			// Returned in the current culture, so it parses the same way as typed input. Keys in
			// neither set return null, and OFF is then rejected.
			if (OffWhenZero.Contains(key))
				return 0.ToString(CultureInfo.CurrentCulture);
			else if (OffWhenNeg.Contains(key))
				return (-1).ToString(CultureInfo.CurrentCulture);
			else
				return null;
		}
	}
}
