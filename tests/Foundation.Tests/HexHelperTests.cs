/*
 * Checks that HexHelper writes and reads hex with the array's last byte as the most significant
 * one, with or without the prefix, and that it throws FormatException on a digit outside 0-9 and
 * A-F.
 */
using Syraren.Utilities.Numerics;
using Xunit;

namespace Foundation.Tests
{
    public class HexHelperTests
    {
        [Fact]
        public void FormatsAndParsesMostSignificantByteFirst()
        {
            var bytes = new byte[] { 0x34, 0x12, 0xAB };

            // The array holds the low byte first, so 0x34, 0x12, 0xAB prints as 0xAB1234.
            Assert.Equal("0xAB1234", HexHelper.BufferToString(bytes));
            Assert.Equal("ab1234", HexHelper.BufferToString(bytes, false, ""));
            Assert.Equal(bytes, HexHelper.HexToByteArray("0xab1234"));
            // The odd-length "123" reads as 0x0123, giving the low byte 0x23 and then 0x01.
            Assert.Equal(new byte[] { 0x23, 0x01 }, HexHelper.HexToByteArray("&h123"));
        }

        [Fact]
        public void RejectsNonHexCharacters()
        {
            Assert.Throws<FormatException>(() => HexHelper.HexToByteArray("0x1G"));
        }
    }
}
