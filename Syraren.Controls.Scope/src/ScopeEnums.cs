/*
 * Enums for scope orientation, operating mode and trigger mode, with explicit values so that int
 * casts keep those exact numbers.
 */
using DataAcquisition;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using Microsoft.Win32;
using RubberBandXyZoomModifier = SciChart.Charting.ChartModifiers.RubberBandXyZoomModifier;
using MouseWheelZoomModifier = SciChart.Charting.ChartModifiers.MouseWheelZoomModifier;

namespace Syraren.Controls.Scope
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    public enum OpModeEnum
    {
        /// <summary>
        /// The values are not contiguous, so other integers cast to this enum have no named member.
        /// </summary>
        STEP_AND_DIRECTION = 11,
        QUADRATURE_A_B = 13,
        SOFTWARE_COMMAND = 20
    }

    public enum TriggerModeEnum
    {
        NORMAL = 0,
        SINGLE = 1,
        AUTO = 2,
        STOP = 3,
        CONTINUOUS = 4
    }
}
