/*
 * Turns XML nodes back into typed .NET values, choosing a reader from the requested type at run
 * time. DeserializeObject is the single entry point. It unwraps Nullable and reads strings,
 * primitives and enums from the node's text. Arrays, lists, enumerables, dictionaries and
 * ISerializable classes go to helpers that find child elements and call DeserializeObject again
 * for each item, key, value or property, so nesting works to any depth. Those generic helpers are
 * bound with MakeGenericMethod because their type arguments are only known at run time.
 * Unparseable text never throws; it becomes null, zero, false, '\0' or the enum default, while
 * unsupported types throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Syraren.Utilities.Persistence
{
    internal static class DeserializeExtensions
    {
        /// <summary>
        /// Reads the raw text of a value element; InnerText joins the text of all descendants, so
        /// an element that holds child elements yields their combined text instead of failing.
        /// </summary>
        private static string? DeserializeValueType(XmlNode node)
        {
            return node.InnerText;
        }

        #region Primitives
        public static bool? DeserializeNullableBool(XmlNode node)
        {
            var data = DeserializeValueType(node);

            // The literal text "null" marks a stored null, so it can be told apart from false; any
            // other text that no parser accepts also gives null.
            if (data == null || data == "null")
            {
                return null;
            }
            else if (bool.TryParse(data, out bool b))
            {
                return b;
            }
            else if (int.TryParse(data, out int i))
            {
                // Integer text is the fallback once bool.TryParse, which accepts "true" and
                // "false" in any letter case, has failed: "0" gives false and any other integer,
                // such as "2" or "-1", gives true.
                return i != 0;
            }

            return null;
        }

        public static byte? DeserializeNullableByte(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            // The invariant culture with NumberStyles.Number allows surrounding whitespace, a
            // leading or trailing sign, thousands separators and a decimal point, but no exponent;
            // out-of-range text such as "300" fails here and gives null, as does the empty text of
            // an element like <X/>.
            if (!byte.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out byte n))
            {
                return null;
            }

            return n;
        }

        public static sbyte? DeserializeNullableSByte(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!sbyte.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out sbyte n))
            {
                return null;
            }

            return n;
        }

        public static char? DeserializeNullableChar(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            // char.TryParse needs exactly one character, so "ab" or empty text gives null.
            if (!char.TryParse(data, out char n))
            {
                return null;
            }

            return n;
        }

        public static decimal? DeserializeNullableDecimal(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!decimal.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal n))
            {
                return null;
            }

            return n;
        }

        public static double? DeserializeNullableDouble(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            // AllowExponent is added to NumberStyles.Number, so text in exponent form such as
            // "1E-05" also parses; the float reader below behaves the same way.
            if (!double.TryParse(data, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out double n))
            {
                return null;
            }

            return n;
        }

        public static float? DeserializeNullableFloat(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!float.TryParse(data, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out float n))
            {
                return null;
            }

            return n;
        }

        public static int? DeserializeNullableInt(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            // Under the invariant culture the comma is the thousands separator, so "1,234" reads
            // as 1234, while "1.5" fails because an int cannot hold the fraction.
            if (!int.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out int n))
            {
                return null;
            }

            return n;
        }

        public static uint? DeserializeNullableUInt(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            // Negative text such as "-1" is out of range for the unsigned types and gives null
            // rather than wrapping around.
            if (!uint.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out uint n))
            {
                return null;
            }

            return n;
        }

        public static long? DeserializeNullableLong(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!long.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out long n))
            {
                return null;
            }

            return n;
        }

        public static ulong? DeserializeNullableULong(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!ulong.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out ulong n))
            {
                return null;
            }

            return n;
        }

        public static short? DeserializeNullableShort(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!short.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out short n))
            {
                return null;
            }

            return n;
        }

        public static ushort? DeserializeNullableUShort(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null || data == "null")
            {
                return null;
            }
            if (!ushort.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out ushort n))
            {
                return null;
            }

            return n;
        }

        public static string DeserializeString(XmlNode node)
        {
            // Text is returned as stored, so the literal "null" stays a four-letter string here
            // and is not turned into a null reference.
            return DeserializeValueType(node) ?? string.Empty;
        }

        /// <summary>
        /// Same parsing rules as DeserializeNullableBool, except that "null" and unparseable text
        /// both give false, so a stored null and a stored false read alike.
        /// </summary>
        public static bool DeserializeBool(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return false;
            }
            else if (bool.TryParse(data, out bool b))
            {
                return b;
            }
            else if (int.TryParse(data, out int i))
            {
                return i != 0;
            }

            return false;
        }

        public static byte DeserializeByte(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            // In this and the following non-nullable readers every failure, whether empty text,
            // overflow or a stored "null", falls back to zero, so a bad value cannot be told apart
            // from a real zero.
            if (!byte.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out byte n))
            {
                return 0;
            }

            return n;
        }

        public static sbyte DeserializeSByte(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!sbyte.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out sbyte n))
            {
                return 0;
            }

            return n;
        }

        public static char DeserializeChar(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return '\0';
            }
            if (!char.TryParse(data, out char n))
            {
                return '\0';
            }

            return n;
        }

        public static decimal DeserializeDecimal(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!decimal.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal n))
            {
                return 0;
            }

            return n;
        }

        public static double DeserializeDouble(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!double.TryParse(data, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out double n))
            {
                return 0;
            }

            return n;
        }

        public static float DeserializeFloat(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!float.TryParse(data, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out float n))
            {
                return 0;
            }

            return n;
        }

        public static int DeserializeInt(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!int.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out int n))
            {
                return 0;
            }

            return n;
        }

        public static uint DeserializeUInt(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!uint.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out uint n))
            {
                return 0;
            }

            return n;
        }

        public static long DeserializeLong(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!long.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out long n))
            {
                return 0;
            }

            return n;
        }

        public static ulong DeserializeULong(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!ulong.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out ulong n))
            {
                return 0;
            }

            return n;
        }

        public static short DeserializeShort(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!short.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out short n))
            {
                return 0;
            }

            return n;
        }

        public static ushort DeserializeUShort(XmlNode node)
        {
            var data = DeserializeValueType(node);

            if (data == null)
            {
                return 0;
            }
            if (!ushort.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out ushort n))
            {
                return 0;
            }

            return n;
        }

        #endregion

        /// <summary>
        /// Enum.TryParse accepts a member name, a comma-separated list of flag names or numeric
        /// text, and is case-sensitive here; numeric text succeeds even when no member has that
        /// value, and failure gives default(T), the value zero.
        /// </summary>
        public static T DeserializeEnum<T>(XmlNode node)
            where T : Enum
        {
            var data = DeserializeValueType(node);

            if (data == null || !Enum.TryParse(typeof(T), data, out object? value))
            {
                return default!;
            }

            return (T)value!;
        }

        public static IList<T> DeserializeList<T>(XmlNode node)
        {
            var type = typeof(T);
            // Items are the child elements named after the item type's Type.Name, not its C#
            // alias: for IList<int> each item must be an <Int32> element. Other children are
            // ignored, matches are read in document order, and an element with no matching
            // children gives an empty list.
            var listItems = node.SelectNodes(type.Name);

            var output = new List<T>();

            foreach (XmlNode? item in listItems)
            {
                output.Add(DeserializeObject<T>(item));
            }

            return output;
        }

        public static IEnumerable<T> DeserializeEnumerable<T>(XmlNode node)
        {
            var type = typeof(T);
            // Same element-name rule as DeserializeList; the List<T> built here is handed back
            // typed as IEnumerable<T>.
            var enumerableItems = node.SelectNodes(type.Name);
            var output = new List<T>();

            foreach (XmlNode? item in enumerableItems)
            {
                output.Add(DeserializeObject<T>(item));
            }

            return output;
        }

        public static T[] DeserializeArray<T>(XmlNode node)
        {
            var type = typeof(T);
            var arrayItems = node.SelectNodes(type.Name);

            // Items are gathered in a List<T> first because their count is only known after the
            // query runs; ToArray then copies them in document order.
            var output = new List<T>();

            foreach (XmlNode? item in arrayItems)
            {
                output.Add(DeserializeObject<T>(item));
            }

            return output.ToArray();
        }

        public static IDictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(XmlNode node)
        {
            var output = new Dictionary<TKey, TValue>();

            // Each entry must be a <Pair> child holding <Key> and <Value> elements; children with
            // another name, or pairs missing either element, are skipped without error.
            foreach (XmlNode? pair in node.ChildNodes)
            {
                if (pair == null || pair.Name != "Pair")
                {
                    continue;
                }

                // The XmlNode indexer returns the first child element with that name, so any extra
                // Key or Value elements in the same pair are ignored.
                var key = pair["Key"];
                var value = pair["Value"];

                if (key == null || value == null)
                {
                    continue;
                }

                var k = DeserializeObject<TKey>(key);
                var v = DeserializeObject<TValue>(value);

                // Indexer assignment lets a repeated key keep the last value instead of throwing
                // as Add would: pairs with key 1 and values "a" then "b" give {1: "b"}.
                output[k] = v;
            }

            return output;
        }

        /// <summary>
        /// Builds the object through its public parameterless constructor, calls its public
        /// parameterless ApplyDefaults method, then overwrites each public read/write property
        /// whose same-named child element exists. A property with no element keeps the value that
        /// ApplyDefaults gave it.
        /// </summary>
        public static T DeserializeSerializable<T>(XmlNode node)
        {
            var type = typeof(T);
            // An empty type array makes GetConstructor match only a public instance constructor
            // that takes no arguments.
            var constructor = type.GetConstructor(new Type[] { });

            if (constructor == null)
            {
                throw new NotSupportedException($"Deserialize: Cannot deserialize class {type.Name} with no public parameterless constructor.");
            }

            var applyDefaults = type.GetMethod("ApplyDefaults", new Type[] { });

            if (applyDefaults == null)
            {
                throw new NotSupportedException($"Deserialize: Cannot deserialize class {type.Name} with no ApplyDefault method with no parameters exists.");
            }

            var output = (T)constructor.Invoke(new object[] { });

            // Defaults must be applied before the property loop, since the loop writes only
            // properties present in the XML and the rest would keep whatever the constructor set.
            applyDefaults.Invoke(output, new object[] { });

            var properties = type.GetProperties();

            foreach (var prop in properties)
            {
                // Only properties with both a getter and a setter are restored; others are left as
                // the constructor and ApplyDefaults set them.
                if (!prop.CanRead || !prop.CanWrite)
                {
                    continue;
                }

                var name = prop.Name;
                var propType = prop.PropertyType;
                var propNode = node.SelectSingleNode(name);

                if (propNode == null)
                {
                    continue;
                }

                // DeserializeObject is generic, so the property's type is bound with
                // MakeGenericMethod before the call; an exception thrown inside reaches the caller
                // wrapped in TargetInvocationException.
                var method = typeof(DeserializeExtensions).GetMethod(nameof(DeserializeObject));

                method = method.MakeGenericMethod(propType);

                var value = method.Invoke(null, new object[] { propNode });

                prop.SetValue(output, value);
            }

            return output;
        }

        /// <summary>
        /// The order of checks matters. String is tested before the interface walk because it
        /// implements IEnumerable&lt;char&gt; and would otherwise be read as a list of characters.
        /// Arrays are tested before it because they implement IList&lt;T&gt;, and a List&lt;T&gt;
        /// cannot be cast to T[]. An ISerializable class that also implements a collection
        /// interface is read property by property.
        /// </summary>
        public static T DeserializeObject<T>(XmlNode node)
        {
            Type type = typeof(T);
            bool isNullable = false;

            // For int? the underlying type is int, so type becomes int and the nullable readers
            // are tried first; a nullable enum finds no nullable reader and falls through to the
            // enum branch, which yields null only for the stored text "null".
            if (Nullable.GetUnderlyingType(type) != null)
            {
                type = Nullable.GetUnderlyingType(type);
                isNullable = true;
            }

            if (isNullable)
            {
                if (type == typeof(bool))
                {
                    // Boxing through object lets the compiler accept the cast to the open T; a
                    // null bool? boxes to null and unboxes back to a null T.
                    return (T)(object)DeserializeNullableBool(node);
                }
                else if (type == typeof(byte))
                {
                    return (T)(object)DeserializeNullableByte(node);
                }
                else if (type == typeof(sbyte))
                {
                    return (T)(object)DeserializeNullableSByte(node);
                }
                else if (type == typeof(char))
                {
                    return (T)(object)DeserializeNullableChar(node);
                }
                else if (type == typeof(decimal))
                {
                    return (T)(object)DeserializeNullableDecimal(node);
                }
                else if (type == typeof(double))
                {
                    return (T)(object)DeserializeNullableDouble(node);
                }
                else if (type == typeof(float))
                {
                    return (T)(object)DeserializeNullableFloat(node);
                }
                else if (type == typeof(int))
                {
                    return (T)(object)DeserializeNullableInt(node);
                }
                else if (type == typeof(uint))
                {
                    return (T)(object)DeserializeNullableUInt(node);
                }
                else if (type == typeof(long))
                {
                    return (T)(object)DeserializeNullableLong(node);
                }
                else if (type == typeof(ulong))
                {
                    return (T)(object)DeserializeNullableULong(node);
                }
                else if (type == typeof(short))
                {
                    return (T)(object)DeserializeNullableShort(node);
                }
                else if (type == typeof(ushort))
                {
                    return (T)(object)DeserializeNullableUShort(node);
                }
            }

            if (type == typeof(string))
            {
                return (T)(object)DeserializeString(node);
            }
            else if (type == typeof(bool))
            {
                return (T)(object)DeserializeBool(node);
            }
            else if (type == typeof(byte))
            {
                return (T)(object)DeserializeByte(node);
            }
            else if (type == typeof(sbyte))
            {
                return (T)(object)DeserializeSByte(node);
            }
            else if (type == typeof(char))
            {
                return (T)(object)DeserializeChar(node);
            }
            else if (type == typeof(decimal))
            {
                return (T)(object)DeserializeDecimal(node);
            }
            else if (type == typeof(double))
            {
                return (T)(object)DeserializeDouble(node);
            }
            else if (type == typeof(float))
            {
                return (T)(object)DeserializeFloat(node);
            }
            else if (type == typeof(int))
            {
                return (T)(object)DeserializeInt(node);
            }
            else if (type == typeof(uint))
            {
                return (T)(object)DeserializeUInt(node);
            }
            else if (type == typeof(long))
            {
                return (T)(object)DeserializeLong(node);
            }
            else if (type == typeof(ulong))
            {
                return (T)(object)DeserializeULong(node);
            }
            else if (type == typeof(short))
            {
                return (T)(object)DeserializeShort(node);
            }
            else if (type == typeof(ushort))
            {
                return (T)(object)DeserializeUShort(node);
            }
            else if (type.IsEnum)
            {
                if (isNullable && DeserializeValueType(node) == "null")
                {
                    return default!;
                }

                // The enum type is only known at run time, so DeserializeEnum is bound to it
                // through reflection and the boxed result unboxes to T.
                var method = typeof(DeserializeExtensions).GetMethod(nameof(DeserializeEnum));

                method = method.MakeGenericMethod(type);

                return (T)method.Invoke(null, new object[] { node });
            }
            else if (type.IsArray)
            {
                var method = typeof(DeserializeExtensions).GetMethod(nameof(DeserializeArray));

                // GetElementType gives the item type, for example int for int[], so the items are
                // read from <Int32> elements.
                method = method.MakeGenericMethod(type.GetElementType());

                return (T)method.Invoke(null, new object[] { node });
            }
            else if (typeof(ISerializable).IsAssignableFrom(type))
            {
                return DeserializeSerializable<T>(node);
            }

            // The type itself is checked before its interfaces, and the first name match picks the
            // branch; matching on a FullName prefix lets a generic interface such as IList`1 match
            // whatever its type arguments are, so a List<int> is caught through its IList<int>
            // interface.
            var types = type.EnumerateTypeAndInterfaces();

            foreach (var t in types)
            {
                if (t.FullName.StartsWith("System.Collections.Generic.IList"))
                {
                    var method = typeof(DeserializeExtensions).GetMethod(nameof(DeserializeList));

                    method = method.MakeGenericMethod(t.GenericTypeArguments);

                    // The result is always the List<> that DeserializeList builds, so the cast
                    // succeeds only when T is List<> or a type List<> derives from or implements.
                    return (T)method.Invoke(null, new object[] { node });
                }
                else if (t.FullName.StartsWith("System.Collections.Generic.IDictionary"))
                {
                    var method = typeof(DeserializeExtensions).GetMethod(nameof(DeserializeDictionary));

                    method = method.MakeGenericMethod(t.GenericTypeArguments);

                    // Likewise the result is a Dictionary<,> filled from <Pair> children, and the
                    // cast needs T to be that type or one it implements.
                    return (T)method.Invoke(null, new object[] { node });
                }
                else if (t.FullName.StartsWith("System.Collections.Generic.IEnumerable"))
                {
                    // IEnumerable<> has a single type argument, the item type; items are read
                    // through DeserializeList, so an IEnumerable<T> target receives a List<T>.
                    var underlying = t.GenericTypeArguments[0];
                    var method = typeof(DeserializeExtensions).GetMethod(nameof(DeserializeList));

                    method = method.MakeGenericMethod(underlying);

                    return (T)method.Invoke(null, new object[] { node });
                }
            }

            throw new NotSupportedException($"DeserializeObject: The type {type.Name} neither primitive or ISerializable.");
        }

        /// <summary>
        /// Yields lazily, first the type and then every interface it implements, including
        /// inherited ones; GetInterfaces returns them in no set order.
        /// </summary>
        public static IEnumerable<Type> EnumerateTypeAndInterfaces(this Type type)
        {
            yield return type;

            foreach (var t in type.GetInterfaces())
            {
                yield return t;
            }
        }
    }
}
