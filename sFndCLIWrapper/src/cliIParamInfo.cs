/*
 * Describes one node parameter's metadata: its string, numeric and typed keys, unit type and
 * scale, group and milestone, write access level, size, volatility, value and sign type, and base
 * minimum and maximum with a flag for using them.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// A ClearPath parameter from the INI list.
    /// </summary>
    public interface cliIParamInfo : IDisposable
    {
        string ParamKey { get; }
        ushort ParamNum { get; }
        cliUnitTypes UnitType { get; }
        Milestones Milestone { get; }
        double ScaleFromBase { get; }
        cliNodeAccessLevel WriteAccessLevel { get; }
        ParameterKeys Key { get; }
        ParamGroups ParamGroup { get; }
        ParamTypes ParamType { get; }
        uint Size { get; }
        bool NonVolatile { get; }
        cliParamValueTypes ParamValueType { get; }
        cliSignTypes SignExtend { get; }
        double BaseMinValue { get; }
        double BaseMaxValue { get; }
        bool UseBaseMinMax { get; }
    }
    //---------------------------------------------------------------------------
}
