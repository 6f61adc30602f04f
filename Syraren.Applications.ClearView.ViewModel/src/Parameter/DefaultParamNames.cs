/*
 * Looks up display names for drive parameters in the description tables, indexing each table by
 * the numeric value of the parameter key. Each name form falls back to a more general one. A
 * config-report name falls back to the short name, and a short name falls back to the long name,
 * whenever the table entry is an asterisk or the key lies beyond the table's length.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class DefaultParamNames : IParamNameSource
    {
        /// <summary>
        /// Returns a parameter's long name. Returns an empty string if there is none.
        /// </summary>
        private static string GetLongName(ParameterKeys parameterKey)
        {
            // Keys at or beyond the table length get an empty string rather than an index error. A
            // found entry has one fixed character sequence replaced before it is returned.
            if (parameterKey < (ParameterKeys)cliParameterDescriptions.Long.Length)
            {
                return cliParameterDescriptions.Long[(int)parameterKey]
                   .Replace("\u00E2\u201E\u00A2", "\u2122");
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a parameter's short name. Defaults to the long name.
        /// </summary>
        private static string GetShortName(ParameterKeys parameterKey)
        {
            if (parameterKey < (ParameterKeys)cliParameterDescriptions.Short.Length
               && cliParameterDescriptions.Short[(int)parameterKey] != "*")
            {
                return cliParameterDescriptions.Short[(int)parameterKey];
            }

            return GetLongName(parameterKey);
        }

        /// <summary>
        /// Returns a parameter's config report name. Defaults to the short name.
        /// </summary>
        private static string GetConfigReportName(ParameterKeys parameterKey)
        {
            if (parameterKey < (ParameterKeys)cliParameterDescriptions.Config.Length
               && cliParameterDescriptions.Config[(int)parameterKey] != "*")
            {
                return cliParameterDescriptions.Config[(int)parameterKey];
            }

            return GetShortName(parameterKey);
        }


        public string GetName(ParameterKeys parameterKey, ParamNameFormat paramNameFormat)
        {
            // Any format other than the two listed returns the long name.
            return paramNameFormat switch
            {
                ParamNameFormat.DisplayShort => GetShortName(parameterKey),
                ParamNameFormat.ConfigReport => GetConfigReportName(parameterKey),
                _ => GetLongName(parameterKey),
            };
        }
    }
}
