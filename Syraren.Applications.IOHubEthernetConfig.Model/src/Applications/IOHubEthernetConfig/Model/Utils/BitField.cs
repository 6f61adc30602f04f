/*
 * Any parameter whose type is assignable to BitField is sent from hex text.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public class BitField(int size, byte[] field)
    {
        public byte[] Field { get; } = field;
        public int Size { get; } = size;
    }
}
