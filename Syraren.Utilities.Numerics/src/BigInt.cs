/*
 * Wraps a single System.Numerics.BigInteger in a struct. Arithmetic, bitwise, comparison, parsing,
 * formatting and conversion members are forwarded to it, and any BigInteger result is wrapped in a
 * new BigInt wherever the signature returns BigInt. No member changes a shared instance: each
 * operator builds a fresh value from the wrapped field, so BigInt acts as an immutable value, like
 * BigInteger. A default BigInt holds zero, because the default BigInteger is zero. Parse(string)
 * adds handling for "0x" and "&h" hex prefixes, and the IConvertible members narrow the value to
 * the built-in numeric types and char.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace Syraren.Utilities.Numerics
{
    /// <summary>
    /// A wrapper on .NET Core's implementation of arbitrarily large integers.
    /// Has all the same semantics as the original.
    /// </summary>
    public struct BigInt : IConvertible
    {
        /// <summary>
        /// This field is the only state. Every member reads it, and it is assigned only by the
        /// constructors and by the ++ and -- operators acting on their own parameter copy.
        /// </summary>
        private BigInteger m_bigInt;

        #region Constructors
        public BigInt(BigInteger value)
        {
            m_bigInt = value;
        }

        public BigInt(int value)
        {
            m_bigInt = new BigInteger(value);
        }

        public BigInt(uint value)
        {
            m_bigInt = new BigInteger(value);
        }

        public BigInt(long value)
        {
            m_bigInt = new BigInteger(value);
        }

        public BigInt(ulong value)
        {
            m_bigInt = new BigInteger(value);
        }

        /// <summary>
        /// BigInteger(float) drops any fractional part, so 2.9f becomes 2 and -2.9f becomes -2. NaN
        /// or infinity throws OverflowException.
        /// </summary>
        public BigInt(float value)
        {
            m_bigInt = new BigInteger(value);
        }

        /// <summary>
        /// The same truncation toward zero applies to doubles, and NaN or infinity throws
        /// OverflowException.
        /// </summary>
        public BigInt(double value)
        {
            m_bigInt = new BigInteger(value);
        }

        /// <summary>
        /// Decimal input is truncated too, so 7.5m becomes 7.
        /// </summary>
        public BigInt(decimal value)
        {
            m_bigInt = new BigInteger(value);
        }

        /// <summary>
        /// Bytes are read as little-endian two's complement, so {0xFF} is -1 and {0xFF, 0x00} is
        /// 255. Output from ToByteArray() round-trips through this constructor.
        /// </summary>
        public BigInt(byte[] value)
        {
            m_bigInt = new BigInteger(value);
        }

        /// <summary>
        /// isUnsigned stops the top bit from being read as a sign, and isBigEndian reverses the
        /// byte order. For example, {0xFF} with isUnsigned true is 255 rather than -1.
        /// </summary>
        public BigInt(ReadOnlySpan<byte> value, bool isUnsigned, bool isBigEndian)
        {
            m_bigInt = new BigInteger(value, isUnsigned, isBigEndian);
        }
        #endregion

        #region Properties
        /// <summary>
        /// These three return BigInteger rather than BigInt, so code that expects a BigInt has to
        /// wrap them, for example new BigInt(BigInt.Zero).
        /// </summary>
        public static BigInteger Zero => BigInteger.Zero;

        public static BigInteger One => BigInteger.One;

        public static BigInteger MinusOne => BigInteger.MinusOne;

        /// <summary>
        /// One counts as a power of two, since it is two to the zeroth power.
        /// </summary>
        public bool IsPowerOfTwo => m_bigInt.IsPowerOfTwo;

        public bool IsZero => m_bigInt.IsZero;

        public bool IsOne => m_bigInt.IsOne;

        public bool IsEven => m_bigInt.IsEven;

        /// <summary>
        /// Sign is -1, 0 or 1.
        /// </summary>
        public int Sign => m_bigInt.Sign;
        #endregion

        #region Operators
        public static explicit operator BigInt(double value)
        {
            return new BigInt(new BigInteger(value));
        }

        public static explicit operator BigInt(decimal value)
        {
            return new BigInt(new BigInteger(value));
        }

        /// <summary>
        /// Narrowing casts to integral types throw OverflowException when the value is out of the
        /// target range, for example (byte) of 256. They never wrap around.
        /// </summary>
        public static explicit operator byte(BigInt value)
        {
            return (byte)value.m_bigInt;
        }

        public static explicit operator sbyte(BigInt value)
        {
            return (sbyte)value.m_bigInt;
        }

        public static explicit operator short(BigInt value)
        {
            return (short)value.m_bigInt;
        }

        public static explicit operator ushort(BigInt value)
        {
            return (ushort)value.m_bigInt;
        }

        public static explicit operator int(BigInt value)
        {
            return (int)value.m_bigInt;
        }

        public static explicit operator uint(BigInt value)
        {
            return (uint)value.m_bigInt;
        }

        public static explicit operator long(BigInt value)
        {
            return (long)value.m_bigInt;
        }

        public static explicit operator ulong(BigInt value)
        {
            return (ulong)value.m_bigInt;
        }

        /// <summary>
        /// Casts to float and double give infinity instead of throwing when the magnitude is too
        /// large. The decimal cast below throws OverflowException instead.
        /// </summary>
        public static explicit operator float(BigInt value)
        {
            return (float)value.m_bigInt;
        }

        public static explicit operator double(BigInt value)
        {
            return (double)value.m_bigInt;
        }

        public static explicit operator decimal(BigInt value)
        {
            return (decimal)value.m_bigInt;
        }

        /// <summary>
        /// Each small type is first widened to int so that the BigInteger(int) constructor is used.
        /// sbyte and short sign-extend, so (sbyte)-1 stays -1.
        /// </summary>
        public static implicit operator BigInt(byte value)
        {
            return new BigInt(new BigInteger((int)value));
        }

        public static implicit operator BigInt(sbyte value)
        {
            return new BigInt(new BigInteger((int)value));
        }

        public static implicit operator BigInt(short value)
        {
            return new BigInt(new BigInteger((int)value));
        }

        public static implicit operator BigInt(ushort value)
        {
            return new BigInt(new BigInteger((int)value));
        }

        public static implicit operator BigInt(int value)
        {
            return new BigInt(new BigInteger(value));
        }

        public static implicit operator BigInt(uint value)
        {
            return new BigInt(new BigInteger(value));
        }

        public static implicit operator BigInt(long value)
        {
            return new BigInt(new BigInteger(value));
        }

        public static implicit operator BigInt(ulong value)
        {
            return new BigInt(new BigInteger(value));
        }

        /// <summary>
        /// This is explicit, unlike the integer conversions above, because the fractional part is
        /// dropped and NaN or infinity throws.
        /// </summary>
        public static explicit operator BigInt(float value)
        {
            return new BigInt(new BigInteger(value));
        }

        /// <summary>
        /// Bitwise operators treat values as two's complement with the sign bit extended
        /// indefinitely, so -1 &amp; 255 is 255 and ~0 is -1.
        /// </summary>
        public static BigInt operator &(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt & right.m_bigInt);
        }

        public static BigInt operator |(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt | right.m_bigInt);
        }

        public static BigInt operator ^(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt ^ right.m_bigInt);
        }

        public static BigInt operator <<(BigInt left, int right)
        {
            return new BigInt(left.m_bigInt << right);
        }

        /// <summary>
        /// A right shift of a negative value rounds toward negative infinity, so -5 &gt;&gt; 1
        /// gives -3, not -2.
        /// </summary>
        public static BigInt operator >>(BigInt left, int right)
        {
            return new BigInt(left.m_bigInt >> right);
        }

        public static BigInt operator ~(BigInt value)
        {
            return new BigInt(~value.m_bigInt);
        }

        public static BigInt operator -(BigInt value)
        {
            return new BigInt(-value.m_bigInt);
        }

        public static BigInt operator +(BigInt value)
        {
            return new BigInt(+value.m_bigInt);
        }

        /// <summary>
        /// value is a copy, so incrementing its field does not touch the caller's variable
        /// directly. The language assigns the returned BigInt back, which gives the usual prefix
        /// and postfix results.
        /// </summary>
        public static BigInt operator ++(BigInt value)
        {
            return new BigInt(++value.m_bigInt);
        }

        public static BigInt operator --(BigInt value)
        {
            return new BigInt(--value.m_bigInt);
        }

        public static BigInt operator +(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt + right.m_bigInt);
        }

        public static BigInt operator -(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt - right.m_bigInt);
        }

        public static BigInt operator *(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt * right.m_bigInt);
        }

        /// <summary>
        /// Division truncates toward zero, so -7 / 2 is -3, and a zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static BigInt operator /(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt / right.m_bigInt);
        }

        /// <summary>
        /// The remainder takes the sign of the dividend: -7 % 2 is -1 and 7 % -2 is 1.
        /// </summary>
        public static BigInt operator %(BigInt left, BigInt right)
        {
            return new BigInt(left.m_bigInt % right.m_bigInt);
        }

        public static bool operator <(BigInt left, BigInt right)
        {
            return left.m_bigInt < right.m_bigInt;
        }

        public static bool operator <=(BigInt left, BigInt right)
        {
            return left.m_bigInt <= right.m_bigInt;
        }

        public static bool operator >(BigInt left, BigInt right)
        {
            return left.m_bigInt > right.m_bigInt;
        }

        public static bool operator >=(BigInt left, BigInt right)
        {
            return left.m_bigInt >= right.m_bigInt;
        }

        /// <summary>
        /// Equality is by numeric value only, so two BigInts built from 5 and from 5.9 are equal.
        /// </summary>
        public static bool operator ==(BigInt left, BigInt right)
        {
            return left.m_bigInt == right.m_bigInt;
        }

        public static bool operator !=(BigInt left, BigInt right)
        {
            return left.m_bigInt != right.m_bigInt;
        }

        /// <summary>
        /// These long and ulong overloads compare against the wrapped value without building a
        /// BigInt first. Results stay exact across both ranges, so a BigInt holding -1 is less than
        /// ulong.MaxValue.
        /// </summary>
        public static bool operator <(BigInt left, long right)
        {
            return left.m_bigInt < right;
        }

        public static bool operator <=(BigInt left, long right)
        {
            return left.m_bigInt <= right;
        }

        public static bool operator >(BigInt left, long right)
        {
            return left.m_bigInt > right;
        }

        public static bool operator >=(BigInt left, long right)
        {
            return left.m_bigInt >= right;
        }

        public static bool operator ==(BigInt left, long right)
        {
            return left.m_bigInt == right;
        }

        public static bool operator !=(BigInt left, long right)
        {
            return left.m_bigInt != right;
        }

        public static bool operator <(long left, BigInt right)
        {
            return left < right.m_bigInt;
        }

        public static bool operator <=(long left, BigInt right)
        {
            return left <= right.m_bigInt;
        }

        public static bool operator >(long left, BigInt right)
        {
            return left > right.m_bigInt;
        }

        public static bool operator >=(long left, BigInt right)
        {
            return left >= right.m_bigInt;
        }

        public static bool operator ==(long left, BigInt right)
        {
            return left == right.m_bigInt;
        }

        public static bool operator !=(long left, BigInt right)
        {
            return left != right.m_bigInt;
        }

        public static bool operator <(BigInt left, ulong right)
        {
            return left.m_bigInt < right;
        }

        public static bool operator <=(BigInt left, ulong right)
        {
            return left.m_bigInt <= right;
        }

        public static bool operator >(BigInt left, ulong right)
        {
            return left.m_bigInt > right;
        }

        public static bool operator >=(BigInt left, ulong right)
        {
            return left.m_bigInt >= right;
        }

        public static bool operator ==(BigInt left, ulong right)
        {
            return left.m_bigInt == right;
        }

        public static bool operator !=(BigInt left, ulong right)
        {
            return left.m_bigInt != right;
        }

        public static bool operator <(ulong left, BigInt right)
        {
            return left < right.m_bigInt;
        }

        public static bool operator <=(ulong left, BigInt right)
        {
            return left <= right.m_bigInt;
        }

        public static bool operator >(ulong left, BigInt right)
        {
            return left > right.m_bigInt;
        }

        public static bool operator >=(ulong left, BigInt right)
        {
            return left >= right.m_bigInt;
        }

        public static bool operator ==(ulong left, BigInt right)
        {
            return left == right.m_bigInt;
        }

        public static bool operator !=(ulong left, BigInt right)
        {
            return left != right.m_bigInt;
        }
        #endregion

        #region Static Members
        public static BigInt Parse(string value)
        {
            BigInteger parsed;
            // Only the very start of the string is checked. Leading whitespace or a sign before
            // the prefix sends the text down the decimal branch, where "-0x1" throws
            // FormatException. A null value throws NullReferenceException here.
            if ((value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase)) || value.StartsWith("&h", StringComparison.InvariantCultureIgnoreCase))
            {
                // Both prefixes are two characters long, so removing "0x".Length characters also
                // strips "&h". A "0" is prepended because NumberStyles.HexNumber reads the top bit
                // of the first digit as a sign: "0xFF" becomes "0FF" and parses as 255, whereas
                // "FF" alone would give -1. "0x" on its own becomes "0" and yields zero, and
                // "0x0FF" becomes "00FF", still 255.
                value = "0" + value.Remove(0, "0x".Length);
                parsed = BigInteger.Parse(value, NumberStyles.HexNumber);
            }
            else
            {
                // Text without a prefix is parsed as a decimal integer using the current culture.
                parsed = BigInteger.Parse(value);
            }

            return new BigInt(parsed);
        }

        /// <summary>
        /// This overload and the other Parse overloads pass the text straight through with no
        /// prefix handling, so "0x10" throws FormatException whatever style is given.
        /// </summary>
        public static BigInt Parse(string value, NumberStyles style)
        {
            return new BigInt(BigInteger.Parse(value, style));
        }

        public static BigInt Parse(string value, IFormatProvider provider)
        {
            return new BigInt(BigInteger.Parse(value, provider));
        }

        public static BigInt Parse(string value, NumberStyles style, IFormatProvider provider)
        {
            return new BigInt(BigInteger.Parse(value, style, provider));
        }

        /// <summary>
        /// On failure BigInteger.TryParse leaves parsed at zero, so result is a zero BigInt. Only
        /// the return value tells a failure apart from a genuine "0". This overload has no hex
        /// prefix handling either.
        /// </summary>
        public static bool TryParse(string value, out BigInt result)
        {
            var success = BigInteger.TryParse(value, out var parsed);
            result = new BigInt(parsed);
            return success;
        }

        public static bool TryParse(string value, NumberStyles style, IFormatProvider provider, out BigInt result)
        {
            var success = BigInteger.TryParse(value, style, provider, out var parsed);
            result = new BigInt(parsed);
            return success;
        }

        public static BigInt Parse(ReadOnlySpan<char> value, NumberStyles style, IFormatProvider provider)
        {
            return new BigInt(BigInteger.Parse(value, style, provider));
        }

        public static bool TryParse(ReadOnlySpan<char> value, out BigInt result)
        {
            var success = BigInteger.TryParse(value, out var parsed);
            result = new BigInt(parsed);
            return success;
        }

        public static bool TryParse(ReadOnlySpan<char> value, NumberStyles style, IFormatProvider provider, out BigInt result)
        {
            var success = BigInteger.TryParse(value, style, provider, out var parsed);
            result = new BigInt(parsed);
            return success;
        }

        /// <summary>
        /// Compare, Max, Min, ModPow and Pow take and return BigInteger values, not BigInt.
        /// </summary>
        public static int Compare(BigInteger left, BigInteger right)
        {
            return BigInteger.Compare(left, right);
        }

        public static BigInt Abs(BigInt value)
        {
            return new BigInt(BigInteger.Abs(value.m_bigInt));
        }

        public static BigInt Add(BigInt left, BigInt right)
        {
            return left + right;
        }

        public static BigInt Subtract(BigInt left, BigInt right)
        {
            return left - right;
        }

        public static BigInt Multiply(BigInt left, BigInt right)
        {
            return left * right;
        }

        public static BigInt Divide(BigInt dividend, BigInt divisor)
        {
            return dividend / divisor;
        }

        /// <summary>
        /// This follows the same truncated-remainder rule as %, so -7 and 2 give -1.
        /// </summary>
        public static BigInt Remainder(BigInt dividend, BigInt divisor)
        {
            return new BigInt(BigInteger.Remainder(dividend.m_bigInt, divisor.m_bigInt));
        }

        /// <summary>
        /// Returns the quotient and passes the remainder out. For example, 17 and 5 give 3 with
        /// remainder 2, and -17 and 5 give -3 with remainder -2.
        /// </summary>
        public static BigInt DivRem(BigInt dividend, BigInt divisor, out BigInt remainder)
        {
            var divRem = BigInteger.DivRem(dividend.m_bigInt, divisor.m_bigInt, out var bigRemainder);
            remainder = new BigInt(bigRemainder);
            return new BigInt(divRem);
        }

        public static BigInt Negate(BigInt value)
        {
            return -value;
        }

        /// <summary>
        /// The natural logarithm is returned as a double. Zero gives negative infinity and a
        /// negative value gives NaN rather than throwing.
        /// </summary>
        public static double Log(BigInt value)
        {
            return BigInteger.Log(value.m_bigInt);
        }

        public static double Log(BigInt value, double baseValue)
        {
            return BigInteger.Log(value.m_bigInt, baseValue);
        }

        public static double Log10(BigInt value)
        {
            return BigInteger.Log10(value.m_bigInt);
        }

        /// <summary>
        /// The result is never negative: gcd(-12, 18) is 6, and gcd(0, 0) is 0.
        /// </summary>
        public static BigInt GreatestCommonDivisor(BigInt left, BigInt right)
        {
            return new BigInt(BigInteger.GreatestCommonDivisor(left.m_bigInt, right.m_bigInt));
        }

        public static BigInteger Max(BigInteger left, BigInteger right)
        {
            return BigInteger.Max(left, right);
        }

        public static BigInteger Min(BigInteger left, BigInteger right)
        {
            return BigInteger.Min(left, right);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a negative exponent and DivideByZeroException for
        /// a zero modulus.
        /// </summary>
        public static BigInteger ModPow(BigInteger value, BigInteger exponent, BigInteger modulus)
        {
            return BigInteger.ModPow(value, exponent, modulus);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a negative exponent, and Pow(x, 0) is 1.
        /// </summary>
        public static BigInteger Pow(BigInteger value, int exponent)
        {
            return BigInteger.Pow(value, exponent);
        }
        #endregion

        #region Override and Interface Members
        /// <summary>
        /// The hash and every Equals overload go through the wrapped value, so equal BigInts hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
           return m_bigInt.GetHashCode();
        }

        /// <summary>
        /// A boxed BigInt is unwrapped and compared by value. Anything else goes to
        /// BigInteger.Equals(object), which is true only for a boxed BigInteger of equal value, so
        /// Equals((object)5L) is false even when this holds 5.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BigInt bigInt)
            {
                return Equals(bigInt);
            }

            return m_bigInt.Equals(obj);
        }

        public bool Equals(long other)
        {
            return m_bigInt.Equals(other);
        }

        public bool Equals(ulong other)
        {
            return m_bigInt.Equals(other);
        }

        public bool Equals(BigInteger other)
        {
            return m_bigInt.Equals(other);
        }

        public bool Equals(BigInt other)
        {
            return m_bigInt.Equals(other.m_bigInt);
        }

        public int CompareTo(long other)
        {
            return m_bigInt.CompareTo(other);
        }

        public int CompareTo(ulong other)
        {
            return m_bigInt.CompareTo(other);
        }

        public int CompareTo(BigInteger other)
        {
            return m_bigInt.CompareTo(other);
        }

        /// <summary>
        /// A boxed BigInt is compared by value. Otherwise BigInteger.CompareTo(object) returns 1
        /// for null and throws ArgumentException for any object that is not a BigInteger, such as a
        /// boxed int.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is BigInt bigInt)
            {
                return m_bigInt.CompareTo(bigInt.m_bigInt);
            }

            return m_bigInt.CompareTo(obj);
        }

        /// <summary>
        /// Produces minimal little-endian two's complement bytes, adding an extra zero byte when
        /// the top bit would otherwise read as a sign. So 255 gives {0xFF, 0x00} and -1 gives
        /// {0xFF}.
        /// </summary>
        public byte[] ToByteArray()
        {
            return m_bigInt.ToByteArray();
        }

        /// <summary>
        /// With isUnsigned true, 255 gives {0xFF}, and a negative value throws OverflowException.
        /// isBigEndian reverses the byte order.
        /// </summary>
        public byte[] ToByteArray(bool isUnsigned, bool isBigEndian)
        {
            return m_bigInt.ToByteArray(isUnsigned, isBigEndian);
        }

        public bool TryWriteBytes(Span<byte> destination, out int bytesWritten, bool isUnsigned, bool isBigEndian)
        {
            return m_bigInt.TryWriteBytes(destination, out bytesWritten, isUnsigned, isBigEndian);
        }

        /// <summary>
        /// 255 counts as 2 bytes signed and 1 byte unsigned, matching the arrays ToByteArray
        /// returns.
        /// </summary>
        public int GetByteCount(bool isUnsigned)
        {
            return m_bigInt.GetByteCount(isUnsigned);
        }

        /// <summary>
        /// Formats as a decimal number using the current culture.
        /// </summary>
        public override string ToString()
        {
            return m_bigInt.ToString();
        }

        public string ToString(IFormatProvider provider)
        {
            return m_bigInt.ToString(provider);
        }

        /// <summary>
        /// The "X" format adds a leading 0 to positive values whose top hex digit is 8 or above, so
        /// 255 gives "0FF" and can be parsed back as HexNumber without turning negative.
        /// </summary>
        public string ToString(string format)
        {
            return m_bigInt.ToString(format);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return m_bigInt.ToString(format, provider);
        }

        public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider provider)
        {
            return m_bigInt.TryFormat(destination, out charsWritten, format, provider);
        }

        /// <summary>
        /// Type.GetTypeCode of a non-primitive struct is TypeCode.Object, so IConvertible callers
        /// see BigInt as a plain object.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return Type.GetTypeCode(typeof(BigInt));
        }

        /// <summary>
        /// Any nonzero value, negative ones included, converts to true.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            return m_bigInt != BigInteger.Zero;
        }

        public byte ToByte(IFormatProvider provider)
        {
            return (byte) m_bigInt;
        }

        public char ToChar(IFormatProvider provider)
        {
            // ToInt32 first throws OverflowException for anything outside the int range. The check
            // below then narrows the range to 0 through 65535, so 65 gives 'A', while 65536 or -1
            // throws OverflowException.
            var code = this.ToInt32(provider);
            if (code > char.MaxValue || code < 0)
                throw new OverflowException("Value too large or too small to fit in a char");
            return (char)code;
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            // There is no DateTime meaning for an integer here, so this always throws.
            throw new InvalidCastException("Cannot convert BigInt to DateTime");
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return (decimal)m_bigInt;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return (double)m_bigInt;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return (short)m_bigInt;
        }

        public int ToInt32(IFormatProvider provider)
        {
            return (int)m_bigInt;
        }

        public long ToInt64(IFormatProvider provider)
        {
            return (long)m_bigInt;
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return (sbyte)m_bigInt;
        }

        public float ToSingle(IFormatProvider provider)
        {
            // Converts through double, so magnitudes beyond the float range become infinity rather
            // than throwing.
            return (float) ToDouble(provider);
        }

        /// <summary>
        /// Only the twelve numeric and char targets tested below are handled. bool, string,
        /// DateTime, BigInt itself and any other type fall through to InvalidCastException.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType == typeof(byte))
            {
                return ToByte(provider);
            }

            if (conversionType == typeof(sbyte))
            {
                return ToSByte(provider);
            }

            if (conversionType == typeof(char))
            {
                return ToChar(provider);
            }

            if (conversionType == typeof(float))
            {
                return ToSingle(provider);
            }

            if (conversionType == typeof(double))
            {
                return ToDouble(provider);
            }

            if (conversionType == typeof(decimal))
            {
                return ToDecimal(provider);
            }

            if (conversionType == typeof(ushort))
            {
                return ToUInt16(provider);
            }

            if (conversionType == typeof(short))
            {
                return ToInt16(provider);
            }

            if (conversionType == typeof(uint))
            {
                return ToUInt32(provider);
            }

            if (conversionType == typeof(int))
            {
                return ToInt32(provider);
            }

            if (conversionType == typeof(ulong))
            {
                return ToUInt64(provider);
            }

            if (conversionType == typeof(long))
            {
                return ToInt64(provider);
            }

            throw new InvalidCastException();
        }

        /// <summary>
        /// Unsigned conversions throw OverflowException for negative values as well as for values
        /// that are too large.
        /// </summary>
        public ushort ToUInt16(IFormatProvider provider)
        {
            return (ushort)m_bigInt;
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return (uint)m_bigInt;
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return (ulong)m_bigInt;
        }
        #endregion
    }
}
