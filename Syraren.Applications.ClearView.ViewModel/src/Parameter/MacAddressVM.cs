/*
 * Shows a bit-field parameter as a six-byte hardware address made of colon-separated hex pairs. On
 * write it accepts either that colon form or a 0x-prefixed hex string, and passes the hex text on
 * to the base Value setter.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    using System.Text;

    using Syraren.Applications.ClearView.Model.Parameters;
    using Syraren.Utilities.Numerics;

    internal class MacAddressVM : NodeBitFieldParamVM
    {

        internal MacAddressVM(INodeBitFieldParam parameter, string parameterName)
            : base(parameter, parameterName)
        { }
        public override string Value
        {
            get
            {
                byte[] valueBytes = m_parameter.ValueRaw;
                // Pads with zero bytes or truncates, so exactly six bytes are formatted.
                System.Array.Resize(ref valueBytes, 6);
                string valueHex = HexHelper.BufferToString(valueBytes, true);

                StringBuilder valueHexColon = new StringBuilder();
                // Starts at index 2, skipping the first two characters of the hex text. If those
                // are followed by twelve digits, colons follow indexes 3, 5, 7, 9 and 11, giving
                // six pairs such as AA:BB:CC:DD:EE:FF.
                for (int index = 2; index <= valueHex.Length - 1; index++)
                {
                    valueHexColon.Append(valueHex[index]);
                    if ((index % 2 == 1) && (index != valueHex.Length - 1))
                    {
                        valueHexColon.Append(':');
                    }
                }

                return valueHexColon.ToString();
            }
            set
            {
                // Null, empty or blank input is ignored and the value is left as it was.
                if (string.IsNullOrWhiteSpace(value) == true)
                {
                    return;
                }

                // The comparison ignores case, so both 0x and 0X prefixes pass through unchanged.
                if (value.StartsWith("0x", System.StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    base.Value = value;
                    return;
                }
                else
                {
                    // For example, AA:BB:CC:DD:EE:FF becomes 0xAABBCCDDEEFF.
                    string valueHex = "0x" + value.Replace(":", string.Empty);
                    base.Value = valueHex;
                }
            }
        }
    }
}
