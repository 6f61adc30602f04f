/*
 * Independent string helpers for fixed-width device text and for display. They cut text at a NUL,
 * split text into NUL-padded fixed-size chunks, shorten a hyphenated part number, and pad text
 * with hair spaces to a target rendered width using WPF glyph metrics.
 */
using System.Text;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Keeps only the characters before the first '\0': "AB\0CD" gives "AB", and a string
        /// without a NUL is returned whole.
        /// </summary>
        public static string SanitizeString(string value)
        {
            var sanitized = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '\0')
                {
                    break;
                }
                sanitized = sanitized.Append(value[i]);
            }
            return sanitized.ToString();
        }

        /// <summary>
        /// Always returns numChunks strings of exactly size characters. Text past size * numChunks
        /// is dropped and any shortfall is filled with '\0': "ABCDE" with size 2 and 4 chunks gives
        /// "AB", "CD", "E\0", "\0\0".
        /// </summary>
        public static string[] ChunkString(string value, int size, int numChunks)
        {
            var result = new string[numChunks];
            var curString = new StringBuilder();
            for (var i = 0; i < numChunks; i++)
            {
                for (var j = 0; j < size; j++)
                {
                    var strPos = i * size + j;
                    if (strPos >= value.Length)
                    {
                        curString = curString.Append('\0');
                        continue;
                    }
                    curString = curString.Append(value[strPos]);
                }
                result[i] = curString.ToString();
                curString = new StringBuilder();
            }
            return result;
        }

        /// <summary>
        /// Requires exactly seven '-'-separated fields, empty ones included, and keeps the first
        /// four: "a-b-c-d-e-f-g" gives "a-b-c-d".
        /// </summary>
        public static string StripFWVerFromPN(string partNum)
        {
            var parts = partNum.Split('-');
            if (parts.Length != 7)
            {
                throw new ArgumentException($"{partNum} is not a valid part number");
            }
            return string.Join('-', parts.Take(4));
        }

        /// <summary>
        /// Sums glyph advance widths times fontSize, and characters missing from the glyph map add
        /// nothing. It then appends as many U+200A as fit in the remaining width, rounded down:
        /// text 40 wide, a forced width of 50 and a spacer of 3 add 3. Text already wider gets
        /// none.
        /// </summary>
        public static string ForceStringWidth(string text, double fontSize, System.Windows.Media.Typeface typeface, double forcedWidth)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            if (typeface.TryGetGlyphTypeface(out var glyphTypeface))
            {
                double textLen = 0;
                ushort glyphIndex;
                foreach (var chr in text)
                {
                    if (glyphTypeface.CharacterToGlyphMap.TryGetValue(chr, out glyphIndex))
                    {
                        textLen += glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
                    }
                }
                // 8202 is the pseudospace unicode code
                if (glyphTypeface.CharacterToGlyphMap.TryGetValue(8202, out glyphIndex))
                {
                    var spacerWidth = glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
                    return new StringBuilder(text).Append('\u200A', Math.Max(0, (int)Math.Floor((forcedWidth - textLen) / spacerWidth))).ToString();
                }
                // could not get the pseudospace character, just return
                return text;
            }
            // could not get the typeface, just return
            return text;
        }
    }
}
