/*
 * Reads dash-separated motor part numbers and derives power levels, model flags and lookup keys
 * from them. Callers pass the number already split on '-' (the string overloads split it
 * themselves), and the methods read fixed segments: index 1 is the model, index 2 the core and
 * index 3 the options. Each method checks fixed character positions or a regex in one segment, and
 * where its guard finds too few segments it returns 0, false or null instead of throwing. The key
 * builders replace or drop characters so that related part numbers produce the same key.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Syraren.Applications.ClearView.Model.Helpers
{
    public static class PartNumberParser
    {
        /// <summary>
        /// The numeric values are used as indexes into the split array, so their order must match
        /// the order of the segments.
        /// </summary>
        private enum PartNumberParts { Cpm = 0, Model, Core, Options } // e.g. AKM32-SK060-K343-SRQ2G

        public static int GetPowerLevel(string[] partNum, bool isHV)
        {
            if (partNum.Length < 3)
                return 0;  // These are intentionally not exception cases, as there are instances where nodes don't support part number

            // The power digit is at index 4 of the core for high-voltage parts and at index 3
            // otherwise. For example, "N1435A" read as high voltage gives "5", and "F360" read as
            // low voltage gives "0".
            var pwrDigit = isHV ? partNum[(int)PartNumberParts.Core].Substring(4, 1) : partNum[(int)PartNumberParts.Core].Substring(3, 1);
            // A wildcard X becomes a fixed level: 2 when the core begins with "343" and 1 for any
            // other core. So "343X" gives 2 and "123X" gives 1.
            if ("X" == pwrDigit || "x" == pwrDigit)
            {
                if ("343" == partNum[(int)PartNumberParts.Core].Substring(0, 3))
                    pwrDigit = "2";
                else
                    pwrDigit = "1";
            }

            // Any non-digit character left at that position gives 0 instead of an exception.
            if (pwrDigit.All(char.IsNumber))
                return System.Convert.ToInt32(pwrDigit, CultureInfo.InvariantCulture);
            else
                return 0;
        }

        public static bool IsModelSK( string[] partNum )
        {
            if (partNum.Length < 2)
                return false;
            var model = partNum[(int)PartNumberParts.Model];
            var pnLen = model.Length;
            var startIdx = pnLen - 2;
            var len = pnLen - startIdx;
            // Only the last two characters of the model count, compared without regard to case:
            // "SDSK" and "sdsk" match, but "SD05K" does not.
            return model.Substring( startIdx, len ).Equals( "SK", System.StringComparison.OrdinalIgnoreCase );
        }

        public static bool IsModelSK(string pn )
        {
            if (null == pn)
                return false;
            // StringSplitOptions.None keeps empty segments, so a segment's index always equals the
            // number of dashes before it.
            return IsModelSK(pn.Split('-', System.StringSplitOptions.None));
        }

        /// <summary>
        /// Checks the part number for the 'A' indicator that designates whether or not the model is actively cooled.
        /// </summary>
        /// <param name="partNum">The corresponding nodes part number in sections.</param>
        /// <returns> true/false corresponding to whether or not the model is active cooled.</returns>
        public static bool IsActivelyCooledModel(string[] partNum)
        {
            if (partNum.Length < 2) { return false; }

            // Cooling is checked only for the core prefixes that IsACG accepts. Any other core
            // counts as not actively cooled, even if it ends in "A".
            if (IsACG(partNum))
            {
                var part = partNum[(int)PartNumberParts.Core];
                var pnCount = part.Length;
                var startIndex = pnCount - 1;
                var count = pnCount - startIndex;
                // The last character of the core decides: "N143A" gives true and "N143P" gives
                // false.
                return part.Substring(startIndex, count).Equals("A", System.StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Checks the indicator at the character index 0 to 4 of the part number parsed into sections.
        /// </summary>
        /// <param name="partNum">The parsed part number to get the index from. </param>
        /// <returns>true/false corresponding to whether or not it's an ACG or DCG.</returns>
        public static bool IsACG(string[] partNum)
        {
            var idx = (int)PartNumberParts.Core;
            // The four-character length check keeps the Substring(0, 4) calls below from throwing
            // on a short core.
            if (partNum.Length <= idx || partNum[idx].Length < 4) { return false; }
            var part = partNum[idx];

            // Individual comparisons for 0-3 (inclusive).
            var startIndex = 0;
            var count = 4 - startIndex;
            // All three checks compare the same case-insensitive prefix, so their order does not
            // change the result. For example, "n056x" matches the second check.
            if (part.Substring(startIndex, count).Equals("N143", System.StringComparison.OrdinalIgnoreCase)) { return true; }

            part = partNum[idx];
            startIndex = 0;
            count = 4 - startIndex;
            if (part.Substring(startIndex, count).Equals("N056", System.StringComparison.OrdinalIgnoreCase)) { return true; }

            part = partNum[idx];
            startIndex = 0;
            count = 4 - startIndex;
            return part.Substring(startIndex, count).Equals("D100", System.StringComparison.OrdinalIgnoreCase);
        }

        public static string CoreKey(string[] partNum, bool isHV)
        {
            if (partNum.Length < 3)
                return null;

            string key;

            if (isHV)
            {
                // The high-voltage key is the core's first four characters plus its last
                // character, so "N1435A" becomes "N143A".
                var corePrefix = partNum[(int)PartNumberParts.Core].Substring(0, 4);
                var core = partNum[(int)PartNumberParts.Core];
                var pnLen = core.Length;
                var startIndex = pnLen - 1;
                var count = pnLen - startIndex;
                key = corePrefix + core.Substring(startIndex, count);

                // A five-character key made of any character, three digits and then A or P is
                // changed to end in P. So "N143A" and "N143P" both give "N143P".
                if (Regex.Match(key, ".[0-9]{3}[AP]").Success)
                {
                    key = partNum[(int)PartNumberParts.Core].Substring(0, 4) + "P";
                }
            }
            else
            {
                // Other parts keep the first three characters, then X, then the last character:
                // "F360" becomes "F36X0".
                var corePrefix = partNum[(int)PartNumberParts.Core].Substring(0, 3);
                var wildcard = "X";
                var core = partNum[(int) PartNumberParts.Core];
                var pnLen = core.Length;
                var startIndex = pnLen - 1;
                var count = pnLen - startIndex;
                key = corePrefix + wildcard + core.Substring(startIndex, count);
            }
            return key;
        }

        public static string Core(string pn)
        {
            if (null == pn)
                return null;
            return Core(pn.Split('-', System.StringSplitOptions.None));
        }

        public static string Core(string[] partNum)
        {
            if (partNum.Length < 3)
                return null;

            // Convert core part, replacing the second-to-last character with 'X'
            var coreKey = partNum[(int)PartNumberParts.Core];
            // Everything except the last two characters is kept. So "F360" gives "F3" + "X" + "0"
            // = "F3X0", and "N143A" gives "N14XA".
            var modelCurrent = coreKey.Substring(0, coreKey.Length - 2);
            const string modelReplacement = "X";
            var remainingSplit = coreKey;
            var pnLen = coreKey.Length;
            var startIndex = pnLen - 1;
            var count = pnLen - startIndex;
            return modelCurrent + modelReplacement + remainingSplit.Substring(startIndex, count);
        }

        public static bool IsSealed(string[] partNum)
        {
            if (partNum.Length < 3)
                return false;

            // The pattern is not anchored, so three digits, any one character and then J, F or H
            // anywhere in the core will match. "3436F" matches and "3436P" does not.
            return Regex.IsMatch(partNum[2], "[0-9]{3}.[JFH]");
        }

        public static string ShaftSize(string[] partNum)
        {
            if (partNum.Length < 4 || partNum[3].Length < 2)
                return null;

            // Returns the second character of the options segment, so options "ABCD" give "B".
            return partNum[3].Substring(1, 1);
        }

        public static string ModelKey(string[] pn)
        {
            // Assumes "AKM21-SD05K-F360-SRQ2G"
            if (pn.Length < 3)
                return null;

            return pn[1];
        }

        public static string CoreAndPowerKey(string pn)
        {
            if (null == pn)
                return null;
            return CoreAndPowerKey(pn.Split('-', System.StringSplitOptions.None));
        }

        public static string CoreAndPowerKey(string[] pn)
        {
            // Assumes "AKM21-SD05K-F360-SRQ2G"
            if (pn.Length < 3)
                return null;

            // Unlike Core and CoreKey, this returns the core with no character replaced, so the
            // power digit stays in the key.
            return pn[2];
        }

        public static string EncResKey(string[] pn)
        {
            // Assumes "AKM21-SD05K-F360-SRQ2G"
            if (pn.Length < 4)
                return null;

            // Built from the model's first two characters and the options' first character: model
            // "SDSK" with options "ABCD" gives "CPOpt_SDA".
            return "CPOpt_" + pn[1].Substring(0, 2) + pn[3].Substring(0, 1);
        }

        public static string SeriesEncResKey(string[] pn)
        {
            // Same as above but returns without 'CPOpt_' prefix
            // Assumes "AKM21-SD05K-F360-SRQ2G"
            if (pn.Length < 4)
                return null;

            return pn[1].Substring(0, 2) + pn[3].Substring(0, 1);
        }
        public static string SwLevelKey(string[] pn)
        {
            // Assumes "AKM21-SD05K-F360-SRQ2G"
            if (pn.Length < 4)
                return null;

            // SK is added only when the whole model equals "SDSK", which is stricter than the
            // suffix test in IsModelSK. The last character of the options ends the key: "SDSK"
            // with "ABCD" gives "SCOpt_SKD", and "SD05K" with "ABCD" gives "SCOpt_D".
            return "SCOpt_" + (pn[1].Equals("SDSK", System.StringComparison.OrdinalIgnoreCase) ? "SK" : string.Empty) + pn[3].Substring(pn[3].Length - 1);
        }
    }
}
