/*
 * Assigns default MinValue and MaxValue bounds to known drive parameters, chosen by ParameterKey.
 * SetupParamBounds picks the int or double overload from the parameter's runtime type. Each
 * overload switches on the key and sets only the bounds listed for it, leaving the other bound
 * untouched. It returns true when the key has an entry and false otherwise. Parameters of any
 * other value type, such as string, get no bounds and return false.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    using System;
    using sFndCLIWrapper;
    public static class ParamDefaultBounds
    {
        // Define basic values
        const double SAMPLE_TIME_MS = 0.296;
        const double CP_RMS_TC_MIN = 0.01;
        const double CP_RMS_TC_MAX = 147d;
        const double CP_RMS_SLOW_TC_MIN = 1d;
        const double CP_RMS_SLOW_TC_MAX = 240d;

        /// <summary>
        /// Evaluates to 220000, the maximum given to the three velocity keys in the double
        /// overload.
        /// </summary>
        const double CP_SPEED_MAX_J = 22000 * 10;

        const double MN_DRV_ACC_MIN = 174.11627197265625;

        const double MN_DRV_ACC_MAX = 1.8695592336894186e+11;

        const double CP_DRV_VEL_MIN = 2.1333333333333333;

        const double CP_DRV_VEL_MAX = 853333.3333333334;

        /// <summary>
        /// These are the signed 24-bit limits, -2^23 and 2^23 - 1. The int overload uses only the
        /// maximum, while CP_MTR_DATUM_S uses both.
        /// </summary>
        const int MN_DRV_DX_MIN = -8388608;
        const int MN_DRV_DX_MAX = 8388607;

        const int CP_MTR_POLE_MIN_U = 2;
        /// <summary>
        /// Nine factors of 2, so 512.
        /// </summary>
        const int CP_MTR_POLE_MAX = 2 * 2 * 2 * 2 * 2 * 2 * 2 * 2 * 2;

        /// <summary>
        /// The is-patterns test the parameter object itself, so a T of int or double reaches its
        /// overload. The constraint lets other convertible types through, and those fall to false.
        /// </summary>
        public static bool SetupParamBounds<T>(IParameter<T> parameter) where T : IConvertible, IComparable
        {
            if (parameter is IParameter<int> iParam)
                return SetBounds(iParam);

            if (parameter is IParameter<double> dParam)
                return SetBounds(dParam);

            return false;
        }


        /// <summary>
        /// Only the bounds assigned in a case change. For example, CP_MTR_I_MAX_U gets a minimum of
        /// 200 and keeps whatever maximum it already has.
        /// </summary>
        static bool SetBounds(IParameter<int> parameter)
        {
            switch (parameter.ParameterKey)
            {
                case ParameterKeys.CP_MTR_I_MAX_U:
                    parameter.MinValue = 200;
                    break;
                case ParameterKeys.CP_SINE_CURRENT_LIMIT_U:
                    parameter.MinValue = 12;
                    break;

                case ParameterKeys.CP_MTR_POLE_U:
                    parameter.MinValue = (int)CP_MTR_POLE_MIN_U;
                    parameter.MaxValue = (int)CP_MTR_POLE_MAX;
                    break;
                case ParameterKeys.MN_MTR_NUM:
                case ParameterKeys.CP_BRAKE_DELAY_U:
                    parameter.MinValue = 0;
                    break;

                // These five keys share the maximum 8388607 with no minimum set.
                case ParameterKeys.MN_DRV_DX:
                case ParameterKeys.MN_DX_MAX_V:
                case ParameterKeys.CP_MTR_DATUM_U:
                case ParameterKeys.CP_HW_POS_LMT_U:
                case ParameterKeys.CP_HW_NEG_LMT_U:
                    parameter.MaxValue = (int)MN_DRV_DX_MAX;
                    break;

                case ParameterKeys.MN_MTR_INDUCTANCE:
                case ParameterKeys.MN_MTR_RESISTANCE:
                    parameter.MaxValue = (int)30;
                    break;
                case ParameterKeys.CP_CURRENT_SHIFT_U:
                    parameter.MaxValue = (int)31;
                    break;

                // Besides CP_MTR_POLE_U, this is the only int key with both bounds set: 3 to 100.
                case ParameterKeys.CP_SAVE_TO_NVM_U:
                    parameter.MinValue = 3;
                    parameter.MaxValue = 100;
                    break;
                // Unlisted int keys keep their bounds and report false.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Several groups of keys share one constant, so their limits move together when it
        /// changes.
        /// </summary>
        static bool SetBounds(IParameter<double> parameter)
        {

            switch (parameter.ParameterKey)
            {
                case ParameterKeys.CP_MTR_PHASE_ANGLE:
                    parameter.MinValue = -180d;
                    parameter.MaxValue = 180d;
                    break;
                case ParameterKeys.CP_RMS_TC:
                    parameter.MinValue = CP_RMS_TC_MIN;
                    parameter.MaxValue = CP_RMS_TC_MAX;
                    break;
                // Only the minimum, 1, is set. CP_RMS_SLOW_TC_MAX is applied to the
                // CP_RMS_SLOW_TC_MIN key further down, not here.
                case ParameterKeys.CP_RMS_SLOW_TC:
                    parameter.MinValue = CP_RMS_SLOW_TC_MIN;
                    break;

                case ParameterKeys.CP_DRV_VEL_MAX_U:
                case ParameterKeys.CP_DRV_VEL:
                case ParameterKeys.MN_DRV_VEL_CMD:
                    parameter.MaxValue = CP_SPEED_MAX_J;
                    break;
                case ParameterKeys.CP_STEP_RESOLUTION:
                case ParameterKeys.MN_DRV_DX_CMD:
                case ParameterKeys.MN_DRV_MOVE_DIST:
                case ParameterKeys.MN_DRV_MOVE_VEL:
                case ParameterKeys.CP_DRV_MOVE_ABS:
                case ParameterKeys.MN_DRV_MOVE_VEL_MAX:
                case ParameterKeys.CP_DRV_MOVE_MINCMP:
                case ParameterKeys.MN_DRV_MOVE_POS:
                case ParameterKeys.CP_DRV_MOVE_REL:
                case ParameterKeys.MN_DRV_HOME_VEL:
                case ParameterKeys.CP_DRV_HOME_OFFSET:
                case ParameterKeys.MN_DRV_JOG_VEL:
                case ParameterKeys.CP_DRV_JOG_DIST:
                case ParameterKeys.MN_DRV_MOVE_DIST_MAX:
                    parameter.MaxValue = 9699.032;
                    break;

                case ParameterKeys.CP_DRV_STOP_VEL:
                    parameter.MinValue = 0d;
                    break;
                case ParameterKeys.MN_DRV_ACCEL_MAX:
                    parameter.MaxValue = 300000d;
                    break;

                // These keys share the range MN_DRV_ACC_MIN to MN_DRV_ACC_MAX, roughly 174.1 to
                // 1.87e11.
                case ParameterKeys.MN_DRV_ACCEL_MAX_U:
                case ParameterKeys.CP_DRV_ACCEL_MAX_U:
                case ParameterKeys.MN_DRV_VEL_CMD_S:
                case ParameterKeys.CP_DRV_VEL_MAX_S:
                case ParameterKeys.MN_ACCEL_MAX_V:
                    parameter.MinValue = MN_DRV_ACC_MIN;
                    parameter.MaxValue = MN_DRV_ACC_MAX;
                    break;
                // These keys share CP_DRV_VEL_MIN to CP_DRV_VEL_MAX, about 2.13 to 853333.33.
                // MN_SPEED_MAX below reuses the same maximum without a minimum.
                case ParameterKeys.CP_DRV_ACCEL_MAX_S:
                case ParameterKeys.CP_MTR_LIM_SPEED_U:
                case ParameterKeys.CP_SPEED_MAX_J:
                case ParameterKeys.MN_SPEED_MAX_V:
                case ParameterKeys.MN_DRV_VEL_LIMIT:
                    parameter.MinValue = CP_DRV_VEL_MIN;
                    parameter.MaxValue = CP_DRV_VEL_MAX;
                    break;

                case ParameterKeys.MN_DRV_TORQUE_RATIO:
                case ParameterKeys.CP_DRV_TORQUE_RATIO:
                    parameter.MaxValue = (double)16382;
                    break;
                case ParameterKeys.CP_EXT_A_SEL_U:
                    parameter.MaxValue = (double)30;
                    break;
                case ParameterKeys.CP_EXT_A_SCL_Q12:
                case ParameterKeys.CP_EXT_A_OFF_Q12:
                case ParameterKeys.CP_EXT_A_BAND_U:
                    parameter.MaxValue = (double)10000;
                    break;
                case ParameterKeys.MN_MTR_I_MAX:
                case ParameterKeys.MN_I_MAX_V:
                    parameter.MaxValue = 4849.516;
                    break;

                case ParameterKeys.CP_MTR_ZERO_REFERENCE_U:
                    parameter.MinValue = -511;
                    parameter.MaxValue = 511;
                    break;
                case ParameterKeys.MN_SPEED_MAX:
                    parameter.MaxValue = CP_DRV_VEL_MAX;
                    break;

                // Others
                case ParameterKeys.CP_RMS_SLOW_TC_MIN:
                    parameter.MinValue = CP_RMS_SLOW_TC_MIN;
                    parameter.MaxValue = CP_RMS_SLOW_TC_MAX;
                    break;
                case ParameterKeys.CP_DRV_MOVE_ACK_U:
                    parameter.MaxValue = 83;
                    break;
                case ParameterKeys.CP_TEMP_WARN_THRESHOLD:
                    parameter.MinValue = 1d;
                    parameter.MaxValue = 10d;
                    break;

                // The integer constants convert implicitly to double, giving -8388608 to 8388607.
                case ParameterKeys.CP_MTR_DATUM_S:
                    parameter.MinValue = MN_DRV_DX_MIN;
                    parameter.MaxValue = MN_DRV_DX_MAX;
                    break;

                // The minimum reuses CP_RMS_TC_MIN, 0.01, and double.MaxValue leaves the top
                // effectively open.
                case ParameterKeys.MN_MTR_DIAMETER:
                case ParameterKeys.CP_MTR_ZED_DIST_S:
                    parameter.MinValue = CP_RMS_TC_MIN;
                    parameter.MaxValue = double.MaxValue;
                    break;
                // Unlisted double keys are untouched and report false.
                default:
                    return false;
            }
            return true;
        }
    }
}
