using System.Collections.Generic;
using Syraren.Proprietary.CommandProtocol;
using Xunit;

namespace Foundation.Tests
{
    public class AccessLevelCommandTests
    {
        [Fact]
        public void GetCommandAndResponseCarryBothLevels()
        {
            var command = new GetAccessLevelCommand();

            // Header 0x80 | address, length, the net access command.
            Assert.Equal(new List<byte> { 0x83, 0x01, 0x05 }, command.GetCommand(3));

            // Application level in bits 2-3, diagnostic level in bits 4-5.
            var response = command.GetResponse(new List<byte> { 0x03, 0x01, 0b11_10_00 }).Match(ok => ok, err => null);
            Assert.Equal(AccessLevel.FULL, response.AppAccessLevel);
            Assert.Equal(AccessLevel.FACTORY, response.DiagAccessLevel);

            // An error reply carries its code, not levels; a reply without the access byte is no answer.
            Assert.Equal(0x2A, command.GetResponse(new List<byte> { 0x23, 0x01, 0x2A }).Match(ok => -1, err => err.ErrorCode));
            Assert.False(command.GetResponse(new List<byte> { 0x13, 0x00 }).IsOk());
        }

        [Fact]
        public void SetCommandEncodesLevelsAndTellsOkFromError()
        {
            var command = new SetAccessLevelCommand(AccessLevel.TUNE, AccessLevel.FULL);

            Assert.Equal(new List<byte> { 0x82, 0x02, 0x05, 0b10_01_00 }, command.CreateCommand(0x12));
            Assert.True(command.GetResponse(new List<byte> { 0x12, 0x00 }).IsOk());

            // Packet type 2 in bits 4-6 of the first byte marks an error; its code follows the length.
            var error = command.GetResponse(new List<byte> { 0x22, 0x01, 0x2A });
            Assert.False(error.IsOk());
            Assert.Equal(0x2A, error.Match(ok => -1, err => err.ErrorCode));
            Assert.False(command.GetResponse(new List<byte>()).IsOk());
        }

        [Fact]
        public void CommandFromStringRejectsNonHexWords()
        {
            Assert.True(CommandFactory.TryFromString(1, "# L 0A FF", out var cmd));
            Assert.Equal("81 02 0A FF", CommandFactory.ToString(cmd));
            Assert.False(CommandFactory.TryFromString(1, "# L XY", out cmd));
            Assert.Null(cmd);
        }
    }
}
