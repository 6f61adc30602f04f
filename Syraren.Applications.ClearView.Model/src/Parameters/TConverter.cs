/*
 * Converts parameter values into a requested numeric type: an IConvertible goes through Convert
 * with invariant culture, and a raw byte array is widened or cut to the width of int, uint, short,
 * ushort, long, ulong or double and then read with BitConverter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal static class TConverter
    {
        /// <summary>
        /// Returns the value as the generic type
        /// </summary>
        /// <typeparam name="T">the type of value to convert to</typeparam>
        /// <param name="value">The current value</param> 
        /// <returns></returns>
        public static T GetAsT<T>(IConvertible value)
        {
            // Invariant culture makes string input parse the same on every locale, so "1.5"
            // becomes 1.5 as a double; a value that cannot be converted throws from
            // Convert.ChangeType.
            return (T) Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value boxed as a <see cref="Double"/>
        /// </summary>
        /// <param name="value">The current value</param>
        /// <returns></returns>
        public static double GetAsDouble(IConvertible value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        [SuppressMessage("ReSharper", "CognitiveComplexity", Justification = "Converting byte[] to a primitive is always complex")]
        public static T GetAsT<T>(byte[] value) where T : IConvertible, IComparable
        {
            // Special case for when the value needs to be larger than currently is
            if (typeof(T) == typeof(int))
            {
                // Resizing pads missing high bytes with zero and drops extra bytes, so short input
                // is zero-extended rather than sign-extended; a null array yields a zero-filled
                // array and so a result of 0.
                Array.Resize(ref value, 4);
                return (T)Convert.ChangeType(BitConverter.ToInt32(value), typeof(T), CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(uint))
            {
                Array.Resize(ref value, 4);
                return (T)Convert.ChangeType(BitConverter.ToUInt32(value), typeof(T), CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(short))
            {
                Array.Resize(ref value, 2);
                // A one-byte array holding 0xFF becomes 0xFF 0x00 and reads as 255, not -1, on a
                // little-endian host.
                return (T)Convert.ChangeType(BitConverter.ToInt16(value), typeof(T), CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(ushort))
            {
                Array.Resize(ref value, 2);
                return (T)Convert.ChangeType(BitConverter.ToUInt16(value), typeof(T), CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(long))
            {
                Array.Resize(ref value, 8);
                return (T)Convert.ChangeType(BitConverter.ToInt64(value), typeof(T), CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(ulong))
            {
                Array.Resize(ref value, 8);
                return (T)Convert.ChangeType(BitConverter.ToUInt64(value), typeof(T), CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(double))
            {
                Array.Resize(ref value, 8);
                // The eight bytes are taken as the bit pattern of a double, so a shorter array
                // gets zero high bytes before being interpreted.
                return (T)Convert.ChangeType(BitConverter.ToDouble(value,0),typeof(T),CultureInfo.InvariantCulture);
            }

            // Any other T, such as float or byte, ends here.
            throw new NotSupportedException($"Can't convert from byte[] to {typeof(T)}.");
        }

        /// <summary>
        /// Returns the value as its raw bytes, the reverse of <see cref="GetAsT{T}(byte[])"/>: the
        /// numeric types give their little-endian BitConverter bytes and a string its ASCII bytes.
        /// </summary>
        /// <typeparam name="T">the type of the value</typeparam>
        /// <param name="value">The current value</param>
        /// <returns></returns>
        public static byte[] GetAsBytes<T>(T value) where T : IConvertible
        {
            switch (value)
            {
                case int i: return BitConverter.GetBytes(i);
                case uint u: return BitConverter.GetBytes(u);
                case short s: return BitConverter.GetBytes(s);
                case ushort us: return BitConverter.GetBytes(us);
                case long l: return BitConverter.GetBytes(l);
                case ulong ul: return BitConverter.GetBytes(ul);
                case double d: return BitConverter.GetBytes(d);
                case string str: return System.Text.Encoding.ASCII.GetBytes(str);
                case null: return Array.Empty<byte>();
            }
            throw new NotSupportedException($"Can't convert from {typeof(T)} to byte[].");
        }
        
    }
}
