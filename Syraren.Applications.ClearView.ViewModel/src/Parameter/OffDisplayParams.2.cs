/*
 * Decides which parameter keys show the text OFF in place of a number, and what number OFF stands
 * for when a user types it back in. OffFormat gives ParameterVM a formatter delegate for keys in
 * one of two sets, or null so the caller falls back to plain string.Format. GetDefaultOffValue
 * supplies the text that ParameterVM parses when the entered value is OFF. Keys in OffWhenZero
 * treat exactly zero as off, keys in OffWhenNeg treat any negative value as off, and the zero set
 * is checked first.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal static class OffDisplayParams
    {
        /// <summary>
        /// Keys whose value of exactly zero is displayed as OFF, and whose OFF input maps back to
        /// 0.
        /// </summary>
        private static readonly HashSet<sFndCLIWrapper.ParameterKeys> OffWhenZero = new HashSet<sFndCLIWrapper.ParameterKeys>
        {
            sFndCLIWrapper.ParameterKeys.k_absEncoderPosVirtHomeHostCmd_ci,
            sFndCLIWrapper.ParameterKeys.k_acc,
            sFndCLIWrapper.ParameterKeys.k_accumulatedShutdownCount,
            sFndCLIWrapper.ParameterKeys.k_baseRealTimeReport_ef,
            sFndCLIWrapper.ParameterKeys.k_baseRealTimeReport_ef_ci,
            sFndCLIWrapper.ParameterKeys.k_campAndGoTargetAutoDistance,
            sFndCLIWrapper.ParameterKeys.k_commandedPositionPtsCmd_d,
            sFndCLIWrapper.ParameterKeys.k_commandedVelocityPtsCmd_d,
            sFndCLIWrapper.ParameterKeys.k_commandInPut,
            sFndCLIWrapper.ParameterKeys.k_dec,
            sFndCLIWrapper.ParameterKeys.k_distanceUserUnits,
            sFndCLIWrapper.ParameterKeys.k_endStopPointA_d,
            sFndCLIWrapper.ParameterKeys.k_endStopPointB_d,
            sFndCLIWrapper.ParameterKeys.k_filteredActualBusCurrents_d,
            sFndCLIWrapper.ParameterKeys.k_lastMoveDist_d,
            sFndCLIWrapper.ParameterKeys.k_lastShutdownMessage_d_ci,
            sFndCLIWrapper.ParameterKeys.k_limitCondition_d,
            sFndCLIWrapper.ParameterKeys.k_limitsShutdown_e,
            sFndCLIWrapper.ParameterKeys.k_limitsShutdown_e_ci,
            sFndCLIWrapper.ParameterKeys.k_limitStateMachineExitReason,
            sFndCLIWrapper.ParameterKeys.k_limitStateMachineState_d,
            sFndCLIWrapper.ParameterKeys.k_positionPerCCControlLimiting_d,
            sFndCLIWrapper.ParameterKeys.k_statusRT_e_ci,
            sFndCLIWrapper.ParameterKeys.k_velLimit,
            sFndCLIWrapper.ParameterKeys.k_workingCampAndGoTargetAutoDistance_ci,
            sFndCLIWrapper.ParameterKeys.k_jerkLimit,
        };

        /// <summary>
        /// Keys whose negative values are displayed as OFF, and whose OFF input maps back to -1.
        /// </summary>
        private static readonly HashSet<sFndCLIWrapper.ParameterKeys> OffWhenNeg = new HashSet<sFndCLIWrapper.ParameterKeys>
        {
            sFndCLIWrapper.ParameterKeys.k_torqueLimit,
            sFndCLIWrapper.ParameterKeys.k_torqueLimiting_d
        };

        /// <summary>
        /// Formats a value that has already been converted to the units being displayed.
        /// </summary>
        internal delegate string OffValueFormatter<T>(T value) where T : IConvertible, IComparable;

        /// <summary>
        /// Returns a local function that captures formatString, so the delegate keeps the format
        /// passed at this call; a null format falls back to {0}.
        /// </summary>
        internal static OffValueFormatter<T>? OffFormat<T>(sFndCLIWrapper.ParameterKeys key, string? formatString) where T : IConvertible, IComparable
        {
            if (OffWhenZero.Contains(key))
            {
                return OffFormat;

                string OffFormat(T v)
                {
                    // Zero is built as an int and converted to T so that CompareTo compares like
                    // types; for T double and key k_acc, 0.0 gives OFF while 12.5 with {0:N2}
                    // gives 12.50.
                    if (v.CompareTo(Convert.ChangeType(0, typeof(T))) == 0)
                    {
                        return "OFF";
                    }
                    return string.Format(formatString ?? "{0}", v);
                }
            }
            else if (OffWhenNeg.Contains(key))
            {
                return OffFormat;

                string OffFormat(T v)
                {
                    // Only strictly negative values count as off, so 0 still prints as a number
                    // while -3 prints OFF.
                    if (v.CompareTo(Convert.ChangeType(0, typeof(T))) < 0)
                    {
                        return "OFF";
                    }
                    return string.Format(formatString ?? "{0}", v);
                }
            }
            // Null tells the caller that this key has no OFF display.
            return null;
        }

        /// <summary>
        /// Returns the number, as text, that the input OFF is replaced with before parsing: 0 for
        /// OffWhenZero keys, -1 for OffWhenNeg keys, and null when the key cannot be set to OFF.
        /// </summary>
        internal static string? GetDefaultOffValue(sFndCLIWrapper.ParameterKeys key)
        {
            if (OffWhenZero.Contains(key))
            {
                return 0.ToString();
            }
            else if (OffWhenNeg.Contains(key))
            {
                return (-1).ToString();
            }
            return null;
        }
    }
}
