/*
 * Immutable descriptor that pairs a ScopeVariable with display text, an optional hotkey, a gain
 * group and two composite format strings. Both format strings are chosen once in the constructor
 * from the variable alone. Equality and hashing use only Variable, so two infos for the same
 * variable with different descriptions compare equal and share a slot in sets and dictionaries.
 * The RPM table overrides five variables and falls back to the counts table for all others.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Nodes.Scope;

namespace Syraren.Applications.ClearView.ViewModel.Scope
{
    /// <summary>
    /// Contains metadata about a scope variable.
    /// </summary>
    public readonly struct ScopeVariableInfo
    {
        /// <summary>
        /// The scope variable.
        /// </summary>
        public ScopeVariable Variable { get; }

        /// <summary>
        /// The scope variable as an integer for speed in arithmetic.
        /// </summary>
        public int VariableInt => (int)this.Variable;

        /// <summary>
        /// The description of this variable as it should be displayed to the user.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// A key on the keyboard which the user may press to switch to this variable.
        /// </summary>
        public Key? Hotkey { get; }

        /// <summary>
        /// Groups this variable belongs to with respect to gain.
        /// </summary>
        public ScopeVariableGroup Group { get; }

        /// <summary>
        /// Format string for use with variable when this <see cref="ScopeVariableInfo"/> represents
        /// variables measured in Counts.
        /// </summary>
        public string FormatStringCounts { get; }
        /// <summary>
        /// Format string for use with variable when this <see cref="ScopeVariableInfo"/> represents
        /// variables measured in RPM.
        /// </summary>
        public string FormatStringRpm { get; }

        #region Equality comparers
        public override bool Equals(object obj)
        {
            if (obj is ScopeVariableInfo info)
            {
                return this.Equals(info);
            }
            return false;
        }

        /// <summary>
        /// Only Variable is compared; Description, Hotkey, Group and the format strings are
        /// ignored.
        /// </summary>
        public bool Equals(ScopeVariableInfo p)
        {
            return Variable == p.Variable;
        }

        public override int GetHashCode()
        {
            return this.Variable.GetHashCode();
        }

        public static bool operator ==(ScopeVariableInfo lhs, ScopeVariableInfo rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ScopeVariableInfo lhs, ScopeVariableInfo rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        /// <summary>
        /// Group defaults to Standard and Hotkey to null. The format strings are derived from
        /// variable alone, so they are the same for every info built for that variable.
        /// </summary>
        public ScopeVariableInfo(ScopeVariable variable, string desc, ScopeVariableGroup group = ScopeVariableGroup.Standard, Key? hotkey = null)
        {
            this.Variable = variable;
            this.Description = desc;
            this.Hotkey = hotkey;
            this.Group = group;
            this.FormatStringCounts = LookupFormatStringCounts(variable);
            this.FormatStringRpm = LookupFormatStringRpm(variable);
        }

        private static string LookupFormatStringCounts(ScopeVariable variable)
        {
            // Composite strings for string.Format, using the current culture's separators. With
            // invariant separators: "{0:#,##0.0}" turns 12345.67 into "12,345.7", "{0:#,##0.0#}"
            // turns 3.14159 into "3.14", "{0:#,##0.0###}" turns 0.123456 into "0.1235" and
            // "{0:#,##0}" turns 1234.4 into "1,234". The default "{0:0.0##}" has no grouping and
            // turns 2 into "2.0".
            return variable switch
            {
                ScopeVariable.PosnMeas
                or ScopeVariable.VelMeas
                or ScopeVariable.TrqMeas
                or ScopeVariable.Power
                or ScopeVariable.kTorqueStatsCurrent
                or ScopeVariable.kIntegrationRPM => "{0:#,##0.0}",
#pragma warning disable format // @formatter:off
                ScopeVariable.Iq_Command
                or ScopeVariable.Iq
                or ScopeVariable.Id_Command
                or ScopeVariable.Id => "{0:#,##0.0#}",
                ScopeVariable.kPowerStatsConsumedWatts => "{0:#,##0.0###}",
                ScopeVariable.Position_Command
                or ScopeVariable.ADCVbus
                or ScopeVariable.VelCmd
                or ScopeVariable.MotorTemp
                or ScopeVariable.UserVar1
                or ScopeVariable.UserVar2
                or ScopeVariable.UserVar3
                or ScopeVariable.UserVar4
                or ScopeVariable.PrePos_Desired
                or ScopeVariable.PosnErr
                or ScopeVariable.kIntegrationCounts => "{0:#,##0}",
#pragma warning restore format // @formatter:on
                ScopeVariable.BusVolts
                or ScopeVariable.Bus_Current
                or ScopeVariable.TrqCmd
                or ScopeVariable.kPowerStatsAvailableWatts
                or ScopeVariable.ADCIin
                or ScopeVariable.ADCIin2 => "{0:#,##0.0}",
                _ => "{0:0.0##}",
            };
        }

        /// <summary>
        /// "{0:#,##0.##}" drops trailing zeros and the decimal point, so 1500 becomes "1,500" and
        /// 1500.256 becomes "1,500.26". All other variables use the counts format.
        /// </summary>
        private static string LookupFormatStringRpm(ScopeVariable variable)
        {
            return variable switch
            {
                ScopeVariable.VelMeas or ScopeVariable.TrqMeas or ScopeVariable.Power or ScopeVariable.kTorqueStatsCurrent or ScopeVariable.kIntegrationRPM => "{0:#,##0.##}",
                _ => LookupFormatStringCounts(variable),
            };
        }
    }
}
