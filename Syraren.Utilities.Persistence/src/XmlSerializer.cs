/*
 * Reads and writes one object as an XML file. Deserialize hands the root element to
 * DeserializeExtensions, or gives a new default object when the file does not exist yet; a file
 * that is not well-formed XML throws XmlException. Serialize writes the mirror image of what the
 * reader takes: values as invariant text (no exponent, which older readers reject), a stored
 * null as the text "null", ISerializable objects as one child element per public read/write
 * property, arrays, lists and enumerables as children named after the item type's Type.Name, and
 * dictionaries as <Pair><Key/><Value/></Pair> children. A null reference is left out, so the
 * reader keeps the default that ApplyDefaults gives it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Syraren.Utilities.Persistence
{
    public class XmlSerializer<T>
        where T : ISerializable, new()
    {
        private readonly string m_path;

        public XmlSerializer(string path)
        {
            m_path = path;
        }

        public T Deserialize()
        {
            if (!File.Exists(m_path))
            {
                return new T();
            }

            var document = new XmlDocument();
            document.Load(m_path);

            return DeserializeExtensions.DeserializeObject<T>(document.DocumentElement!);
        }

        public void Serialize(T value)
        {
            var document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            var root = document.CreateElement(typeof(T).Name);
            document.AppendChild(root);
            WriteValue(root, value, typeof(T));

            var folder = Path.GetDirectoryName(m_path);

            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            document.Save(m_path);
        }

        private static void WriteValue(XmlElement element, object? value, Type type)
        {
            if (value == null)
            {
                element.InnerText = "null";
                return;
            }

            type = Nullable.GetUnderlyingType(type) ?? value.GetType();

            switch (value)
            {
                case string text:
                    element.InnerText = text;
                    return;
                case double real:
                    element.InnerText = WithoutExponent(real.ToString("R", CultureInfo.InvariantCulture));
                    return;
                case float real:
                    element.InnerText = WithoutExponent(real.ToString("R", CultureInfo.InvariantCulture));
                    return;
                case ISerializable:
                    WriteProperties(element, value, type);
                    return;
                case IDictionary dictionary:
                    WriteDictionary(element, dictionary, type);
                    return;
                case IEnumerable items:
                    WriteItems(element, items, type);
                    return;
                default:
                    // Enums give their member names, which is what Enum.TryParse reads back.
                    element.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                    return;
            }
        }

        private static void WriteProperties(XmlElement element, object value, Type type)
        {
            foreach (var prop in type.GetProperties())
            {
                if (!prop.CanRead || !prop.CanWrite || prop.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                var propValue = prop.GetValue(value);

                if (propValue == null && Nullable.GetUnderlyingType(prop.PropertyType) == null)
                {
                    continue;
                }

                WriteValue(AddChild(element, prop.Name), propValue, prop.PropertyType);
            }
        }

        private static void WriteDictionary(XmlElement element, IDictionary dictionary, Type type)
        {
            var arguments = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };

            foreach (DictionaryEntry entry in dictionary)
            {
                var pair = AddChild(element, "Pair");
                WriteValue(AddChild(pair, "Key"), entry.Key, arguments[0]);
                WriteValue(AddChild(pair, "Value"), entry.Value, arguments[1]);
            }
        }

        private static void WriteItems(XmlElement element, IEnumerable items, Type type)
        {
            var itemType = type.IsArray ? type.GetElementType()! : GenericArguments(type, typeof(IEnumerable<>))?[0] ?? typeof(object);

            foreach (var item in items)
            {
                WriteValue(AddChild(element, itemType.Name), item, itemType);
            }
        }

        private static Type[]? GenericArguments(Type type, Type genericInterface)
        {
            return type.EnumerateTypeAndInterfaces()
                       .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericInterface)?
                       .GenericTypeArguments;
        }

        private static XmlElement AddChild(XmlElement parent, string name)
        {
            var child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }

        /// <summary>
        /// Turns round-trip text such as "1.5E-07" into plain decimal text such as "0.00000015",
        /// keeping every digit, so that readers parsing without AllowExponent still read it.
        /// </summary>
        private static string WithoutExponent(string roundTrip)
        {
            var e = roundTrip.IndexOf('E');

            if (e < 0)
            {
                return roundTrip;
            }

            var mantissa = roundTrip.Substring(0, e);
            var exponent = int.Parse(roundTrip.Substring(e + 1), CultureInfo.InvariantCulture);
            var sign = mantissa.StartsWith("-") ? "-" : string.Empty;
            mantissa = mantissa.TrimStart('-');
            var point = mantissa.IndexOf('.');
            var digits = mantissa.Replace(".", string.Empty);
            var integerLength = (point < 0 ? mantissa.Length : point) + exponent;

            if (integerLength <= 0)
            {
                return sign + "0." + new string('0', -integerLength) + digits;
            }

            if (integerLength >= digits.Length)
            {
                return sign + digits + new string('0', integerLength - digits.Length);
            }

            return sign + digits.Substring(0, integerLength) + "." + digits.Substring(integerLength);
        }
    }
}
