/*
 * Describes one plottable drive signal and fixes, once at construction, how its values are
 * formatted in encoder counts and in revolution-based units. The constructor stores the identity,
 * label, group and optional hotkey, then calls the two format lookups. The RPM lookup defers to
 * the counts lookup for most signals. Equality and hashing look only at Variable, so entries stay
 * consistent as dictionary keys or list items.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Nodes.Scope;

namespace Syraren.Applications.ClearView.ViewModel.Scope
{
    /// <summary>
    /// Being a struct, a default instance never runs the constructor, so its Description and both
    /// format strings are null.
    /// </summary>
    public struct ScopeVariableInfo
    {
        public ScopeVariablesEnum Variable { get; }
        /// <summary>
        /// Numeric form of Variable, taken as a plain cast of the enum value.
        /// </summary>
        public int VariableInt { get { return ((int)Variable); } }
        public string Description { get; }
        public Key? Hotkey { get; }
        public ScopeVariableGroup Group { get; }
        public string FormatStringCounts { get; }
        public string FormatStringRpm { get; }

        /// <summary>
        /// Returns false for null or any other type; a boxed ScopeVariableInfo is unboxed and
        /// compared by Variable.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ScopeVariableInfo)
            {
                ScopeVariableInfo d = (ScopeVariableInfo)obj;
                return this.Equals(d);
            }

            return false;
        }

        /// <summary>
        /// Description, Hotkey, Group and the format strings are ignored, so two entries for the
        /// same signal with different labels are equal.
        /// </summary>
        public bool Equals(ScopeVariableInfo p)
        {
            return (this.Variable == p.Variable);
        }

        public override int GetHashCode()
        {
            // Hashes only Variable, which matches Equals, so equal entries always share a hash
            // code.
            return this.Variable.GetHashCode();
        }

        public static bool operator == (ScopeVariableInfo lhs, ScopeVariableInfo rhs)
        {
            return lhs.Equals(rhs);
        }
        public static bool operator != (ScopeVariableInfo lhs, ScopeVariableInfo rhs)
        {
            return !(lhs == rhs);
        }

        public ScopeVariableInfo(ScopeVariablesEnum variable, string desc, ScopeVariableGroup group=ScopeVariableGroup.Standard, Key? hotkey=null)
        {
            this.Variable = variable;
            this.Description = desc;
            this.Hotkey = hotkey;
            this.Group = group;

            // Both format fields are derived from the variable alone, so a given signal always
            // gets the same formats whatever label or group it is given.
            this.FormatStringCounts = LookupFormatStringCounts(variable);
            this.FormatStringRpm = LookupFormatStringRpm(variable);
        }

        /// <summary>
        /// Returns a composite format for string.Format. With comma grouping, "{0:#,##0.0}" turns
        /// 12345.67 into "12,345.7", and "{0:#,##0.0#}" turns 1.256 into "1.26".
        /// </summary>
        static string LookupFormatStringCounts(ScopeVariablesEnum variable)
        {
            string formatStr;

            switch (variable)
            {
                case ScopeVariablesEnum.CommandPosition:
                case ScopeVariablesEnum.MeasuredPosition:
                case ScopeVariablesEnum.PositionError:
                case ScopeVariablesEnum.CommandVelocity:
                case ScopeVariablesEnum.MeasuredVelocity:
                case ScopeVariablesEnum.CommandTrqCurrent:
                    formatStr = "{0:#,##0.0}";
                    break;

                case ScopeVariablesEnum.CommandPositionCumulative:
                case ScopeVariablesEnum.MeasuredPositionCumulative:
                case ScopeVariablesEnum.MeasuredTrqCurrent:
                case ScopeVariablesEnum.DcBusVoltage:
                    formatStr = "{0:#,##0.0#}";
                    break;

                case ScopeVariablesEnum.ServoCoreTemperature:
                    formatStr = "{0:#,##0.0###}";
                    break;

                case ScopeVariablesEnum.Hlfb:
                case ScopeVariablesEnum.HlfbState:
                case ScopeVariablesEnum.HlfbCarrier:
                case ScopeVariablesEnum.HlfbCarrierStandard:
                case ScopeVariablesEnum.HlfbModeLoc:
                case ScopeVariablesEnum.HlfbModeStateLoc:
                case ScopeVariablesEnum.PrbsDriveLocal:
                case ScopeVariablesEnum.StatusReg:
                case ScopeVariablesEnum.StatusRT:
                case ScopeVariablesEnum.AlertReg:
                case ScopeVariablesEnum.WarnReg:
                    // Whole numbers only: 1234.6 is shown as "1,235".
                    formatStr = "{0:#,##0}";
                    break;

                case ScopeVariablesEnum.DebugCmdDisplacement:
                case ScopeVariablesEnum.DebugCmdVelocity:
                case ScopeVariablesEnum.DebugCmdAcceleration:
                case ScopeVariablesEnum.PositionKpNonlinearUnfiltered:
                case ScopeVariablesEnum.PositionKpNonlinearFiltered:
                case ScopeVariablesEnum.PositionKpNonlinearDistanceFraction:
                    formatStr = "{0:#,##0.0}";
                    break;

                default:
                    // Unlisted signals get no group separator and one to three decimals: 1234.5 is
                    // shown as "1234.5".
                    formatStr = "{0:0.0##}";
                    break;
            }

            return formatStr;
        }

        /// <summary>
        /// For the five listed position and velocity signals, 1500 is shown as "1,500" and 12.345
        /// as "12.35".
        /// </summary>
        static string LookupFormatStringRpm(ScopeVariablesEnum variable)
        {
            string formatStr;

            switch (variable)
            {
                case ScopeVariablesEnum.CommandPosition:
                case ScopeVariablesEnum.MeasuredPosition:
                case ScopeVariablesEnum.CommandVelocity:
                case ScopeVariablesEnum.MeasuredVelocity:
                case ScopeVariablesEnum.DebugCmdVelocity:
                    formatStr = "{0:#,##0.##}";
                    break;

                default:
                    // Every other signal, including PositionError, uses the same format in both
                    // unit modes.
                    formatStr = LookupFormatStringCounts(variable);
                    break;
            }

            return formatStr;
        }
    }
}
