/*
 * Supplies default minimum and maximum values for known drive parameters, keyed by parameter.
 * SetupParamBounds picks a typed SetBounds from the parameter's runtime type. Each one maps the
 * parameter's key through a switch to an optional lower and upper bound, writes only the sides
 * present through MinValue and MaxValue, and reports whether it set anything. NodeParameter calls
 * this from its constructor and ORs the result into UseMinMax, so any parameter given a bound is
 * clamped on write. Because the bounds go through those setters, base limits already on the
 * parameter still take priority.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public static class ParamDefaultBounds
    {
        //These are based on sample rates
        private const double SAMPLE_TIME_MS = 0.296;

        private const double CP_RMS_TC_MIN = 0.01;
        private const double CP_RMS_TC_MAX = 147;

        private const double CP_RMS_SLOW_TC_MIN = 1;
        private const double CP_RMS_SLOW_TC_MAX = 240;

        private const double CP_SPEED_MAX_J = 220000;

        private const double MN_DRV_ACC_MIN = 174.11627197265625;
        private const double MN_DRV_ACC_MAX = 1.8695592336894186e+11;

        private const double CP_DRV_VEL_MIN = 2.1333333333333333;
        private const double CP_DRV_VEL_MAX = 853333.3333333334;


        /// <summary>
        /// Shifting the all-ones word left 23 bits and reading it as signed gives -8388608, that is
        /// -2^23. Together with the maximum 0x007fffff = 8388607, this spans the signed 24-bit
        /// range.
        /// </summary>
        private const Int32 MN_DRV_DX_MIN = unchecked((Int32) (0xffffffff << 23));
        private const Int32 MN_DRV_DX_MAX = 0x007fffff;

        private const Int32 CP_MTR_POLE_MIN_U = 2;
        private const Int32 CP_MTR_POLE_MAX = 512;


        /// <summary>
        /// The parameter is tested against the three handled types at run time; any other T gets no
        /// default bounds and a result of false.
        /// </summary>
        public static bool SetupParamBounds<T>(INodeParameter<T> parameter) where T : IConvertible, IComparable
        {
            //Since T is known to be IConvertible, all conversions are guranteed valid
            if (parameter is INodeParameter<Int32> iParam)
            {
                return SetBounds(iParam);
            }
            
            if (parameter is INodeParameter<double> dParam)
            {
                return SetBounds(dParam);
            }

            if (parameter is INodeParameter<UInt32> uiParam)
            {
                return SetBounds(uiParam);
            }

            return false;
        }




        /// <summary>
        /// Keys that are not listed fall to default, which for a tuple of nullables is (null, null).
        /// </summary>
        private static bool SetBounds(INodeParameter<Int32> parameter)
        {
            (Int32? min, Int32? max) = ((Int32?, Int32?))(parameter.ParamKey switch
            {
                sFndCLIWrapper.ParameterKeys.CP_AMP_VOLTAGE => (min: 200, null),
                sFndCLIWrapper.ParameterKeys.CP_PWM_DT => (min: 12, null),
                sFndCLIWrapper.ParameterKeys.Poles => (min: CP_MTR_POLE_MIN_U, max: CP_MTR_POLE_MAX),
                sFndCLIWrapper.ParameterKeys.MN_DRV_ABORT => (min: 0, null),
                sFndCLIWrapper.ParameterKeys.MN_DRV_STATUS2 => (min: 0, null),

                sFndCLIWrapper.ParameterKeys.MN_MOVE_DX => (null, max: MN_DRV_DX_MAX),
                sFndCLIWrapper.ParameterKeys.MN_POS_E2_TOL => (null, max: MN_DRV_DX_MAX),
                sFndCLIWrapper.ParameterKeys.MN_POS_E3_BAND => (null, max: MN_DRV_DX_MAX),
                sFndCLIWrapper.ParameterKeys.MN_POSFUNC_IN2 => (null, max: MN_DRV_DX_MAX),
                sFndCLIWrapper.ParameterKeys.CP_MTR_MAX_POSERR => (null, max: MN_DRV_DX_MAX),


                sFndCLIWrapper.ParameterKeys.CP_MTR_IRATED => (null, 30),
                sFndCLIWrapper.ParameterKeys.IMax => (null, 30),

                sFndCLIWrapper.ParameterKeys.MN_MOVE_LIMIT_POS => (null, 31),
                sFndCLIWrapper.ParameterKeys.CP_HW_TEMP_OVERLIMIT => (min: 3, max: 100),
                sFndCLIWrapper.ParameterKeys.CP_COUNTSREV_INT => (null, (2 << 25) - 1),
                sFndCLIWrapper.ParameterKeys.CP_COUNTSREV_FRAC => (null, (2 << 25) - 1),
                

                _ => default
            });

            // No entry means the parameter is left untouched, and the false result leaves
            // UseMinMax as the base limits set it.
            if (min == null && max == null)
            {
                return false;
            }

            // Only present sides are written. A max-only key such as MN_MOVE_DX is capped at
            // 8388607 and keeps whatever MinValue it had. CP_COUNTSREV_INT gets a maximum of (2 <<
            // 25) - 1 = 67108863 and no minimum.
            if (min != null)
            {
                parameter.MinValue = (Int32)min;
            }

            if (max != null)
            {
                parameter.MaxValue = (Int32)max;
            }

            return true;
        }

        /// <summary>
        /// Same scheme for double parameters, with several keys sharing one pair through or
        /// patterns. CP_MOVE_TOLERANCE reuses the 24-bit Int32 limits converted to double. The comm
        /// time keys take 0.01 as a floor, and double.MaxValue leaves them effectively unbounded
        /// above.
        /// </summary>
        private static bool SetBounds(INodeParameter<double> parameter)
        {
            (double? min, double? max) = ((double?, double?))(parameter.ParamKey switch
            {
                sFndCLIWrapper.ParameterKeys.RmsTc => (min: CP_RMS_TC_MIN, max: CP_RMS_TC_MAX),
                sFndCLIWrapper.ParameterKeys.DF_GTG_MOVE_VMIN => (min:1, null),
                sFndCLIWrapper.ParameterKeys.MN_MOVE_VCOAST or sFndCLIWrapper.ParameterKeys.VelocityCmd or sFndCLIWrapper.ParameterKeys.MN_DRV_VEL_CMD2 => (null, max: CP_SPEED_MAX_J),
                

                sFndCLIWrapper.ParameterKeys.MN_MOVE_ACC or sFndCLIWrapper.ParameterKeys.MN_MOVE_DEC or
                    sFndCLIWrapper.ParameterKeys.CP_MON_A_THRESH or sFndCLIWrapper.ParameterKeys.CP_MON_A_THRESH_RES or sFndCLIWrapper.ParameterKeys.CP_MON_A_THRESH_MOVE or
                    sFndCLIWrapper.ParameterKeys.EX_ACC_SCALER or sFndCLIWrapper.ParameterKeys.MN_MOVE_JERK or 
                    sFndCLIWrapper.ParameterKeys.MN_DRV_ACC_CMD or sFndCLIWrapper.ParameterKeys.MN_DRV_ACC_CMD2
                   => (min: null, max: 9699.032),
                
                sFndCLIWrapper.ParameterKeys.HomingAccel or sFndCLIWrapper.ParameterKeys.HomingDecel or 
                    sFndCLIWrapper.ParameterKeys.HomingAccel or sFndCLIWrapper.ParameterKeys.HomingDecel or sFndCLIWrapper.ParameterKeys.MN_SEEK_DEC_RATE 
                    => (min: MN_DRV_ACC_MIN, max: MN_DRV_ACC_MAX),
                
                sFndCLIWrapper.ParameterKeys.AbsolutePositionHomingVelocity or sFndCLIWrapper.ParameterKeys.CP_SEEK_BRAKE_SPEED or
                    sFndCLIWrapper.ParameterKeys.AbsolutePositionHomingVelocity or sFndCLIWrapper.ParameterKeys.AbsolutePositionHomingVelocity or
                    sFndCLIWrapper.ParameterKeys.CP_MTR_PARAM_VMAX or sFndCLIWrapper.ParameterKeys.CP_FB_CALC_DELTA_VEL
                    => (min: CP_DRV_VEL_MIN, max: CP_DRV_VEL_MAX),

                sFndCLIWrapper.ParameterKeys.CP_IDENT_MIN_MAX_ANGLE or sFndCLIWrapper.ParameterKeys.MN_MOUT_OFFSET => (min: null, max: 16382),

                sFndCLIWrapper.ParameterKeys.CP_AMP_CURRENT => (min: null, max: 30),
                sFndCLIWrapper.ParameterKeys.TorqueCmd or sFndCLIWrapper.ParameterKeys.MN_CUR_COMMAND2 or sFndCLIWrapper.ParameterKeys.MN_CUR_COMMAND3 => (null, 10000),
                
                
                sFndCLIWrapper.ParameterKeys.PositionCmd or sFndCLIWrapper.ParameterKeys.DF_GTG_MOVE_POSOFFSET => (null, 4849.516),
                
                sFndCLIWrapper.ParameterKeys.MN_DRV_PVT_TIME_PVTEXE_ADVANCE => (min: -511, max: 511),

                sFndCLIWrapper.ParameterKeys.CP_DRV_VEL_PVT_FF 
                    => (min: null, max: CP_DRV_VEL_MAX),
                
                sFndCLIWrapper.ParameterKeys.RmsSlowTc => (CP_RMS_SLOW_TC_MIN, CP_RMS_SLOW_TC_MAX),
                sFndCLIWrapper.ParameterKeys.CP_MTR_PARAM_TMAX => (min: null, max: 83),
                sFndCLIWrapper.ParameterKeys.MN_MOVE_RES_TRIGORIGIDX => (min: 1, max: 10),
                sFndCLIWrapper.ParameterKeys.CP_MOVE_TOLERANCE => (min: MN_DRV_DX_MIN, max: MN_DRV_DX_MAX),


                //Generic comms bounds
                sFndCLIWrapper.ParameterKeys.EX_COMM_TIME_US or sFndCLIWrapper.ParameterKeys.ST_LSHARE_COMM_TIME_US => (CP_RMS_TC_MIN, double.MaxValue),



                sFndCLIWrapper.ParameterKeys.GST_SENSOR01
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR02
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR03
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR04
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR05
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR06
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR07
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR08
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR09
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR10
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR11
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR12
                or sFndCLIWrapper.ParameterKeys.GST_SENSOR13 => (0.0, 10000.0),


                sFndCLIWrapper.ParameterKeys.GST_SENSOR14_REALMIN
                => (0.0, 20000.0),

                _ => default
            });

            if (min == null && max == null)
            {
                return false;
            }

            if (min != null)
            {
                // The cast unwraps the nullable and is reached only when it has a value.
                parameter.MinValue = (double)min;
            }

            if (max != null)
            {
                parameter.MaxValue = (double)max;
            }

            return true;
        }


        /// <summary>
        /// Only EX_DEVICE_TYPE has a default here: a minimum of 1 and no maximum.
        /// </summary>
        private static bool SetBounds(INodeParameter<UInt32> parameter)
        {
            (UInt32? min, UInt32? max) = ((UInt32?, UInt32?))(parameter.ParamKey switch
            {
                sFndCLIWrapper.ParameterKeys.EX_DEVICE_TYPE => (1, null),
                
                _ => default
            });

            if (min == null && max == null)
            {
                return false;
            }

            if (min != null)
            {
                parameter.MinValue = (UInt32)min;
            }

            if (max != null)
            {
                parameter.MaxValue = (UInt32)max;
            }

            return true;
        }
    }
}
