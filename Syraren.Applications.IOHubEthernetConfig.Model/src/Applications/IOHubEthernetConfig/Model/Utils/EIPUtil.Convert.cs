/*
 * Typed half of EIPUtil's value encoding: turns a parameter value into configuration message
 * bytes, leaving room for the message header in front. Text is ASCII, bit fields and byte arrays
 * go as they are, and numbers go little-endian at their own width.
 */
using System.Text;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public static partial class EIPUtil
    {
        /// <summary>
        /// Returns headerLen zero bytes followed by the value's bytes; for example an int 5 with a
        /// header of 3 gives [0, 0, 0, 5, 0, 0, 0].
        /// </summary>
        public static byte[] ConvertParamValueToConfigValue<T>(T paramValue, int headerLen)
        {
            byte[] valueData = paramValue switch
            {
                string s => Encoding.ASCII.GetBytes(s),
                BitField b => b.Field,
                byte[] a => a,
                bool v => [(byte)(v ? 1 : 0)],
                byte v => [v],
                char v => BitConverter.GetBytes(v),
                short v => BitConverter.GetBytes(v),
                ushort v => BitConverter.GetBytes(v),
                int v => BitConverter.GetBytes(v),
                uint v => BitConverter.GetBytes(v),
                long v => BitConverter.GetBytes(v),
                ulong v => BitConverter.GetBytes(v),
                float v => BitConverter.GetBytes(v),
                double v => BitConverter.GetBytes(v),
                _ => throw new ArgumentException($"Unknown parameter type {typeof(T)}"),
            };
            // Numbers are sent little-endian whatever the host order.
            if (!BitConverter.IsLittleEndian && paramValue is not (string or BitField or byte[]))
            {
                valueData = valueData.Reverse().ToArray();
            }

            var data = new byte[headerLen + valueData.Length];
            valueData.CopyTo(data, headerLen);
            return data;
        }
    }
}
