/*
 * Passes hand-built frames straight to the static parsers, with no connection, and checks that
 * each parser accepts a frame whose checksum or length agrees and refuses it once one byte
 * changes.
 */
using System.Collections.Generic;
using WBP_Home.Class;
using WBP_Home.Decode;

namespace WBP_Home.Tests
{
    public class ParserTests
    {
        [Fact]
        public void ARawChecksumFrameIsTakenOnlyWhenItsChecksumFits()
        {
            // The last byte, 0x06, is the sum of the five bytes before it: 0x01 + 0x00 + 0x03 +
            // 0x00 + 0x02.
            var frame = new List<byte> { 0x06, 0x01, 0x00, 0x03, 0x00, 0x02, 0x06 };
            Assert.True(DataParser.ParseMemoryIndex(frame, out MemoryIndex index));
            Assert.Equal(3, index.TotalMemoryIndex);
            frame[6] = 0x07;
            Assert.False(DataParser.ParseMemoryIndex(frame, out _));
        }

        [Fact]
        public void AnAsciiChecksumFrameIsTakenOnlyWhenItsChecksumFits()
        {
            // "A" as the hex digits '4','1', then their sum 0x65 as '6','5'.
            var frame = new List<byte> { 0x06, 0x34, 0x31, 0x36, 0x35 };
            Assert.True(DeviceInfoParser.ParseDeviceName(frame, out string name));
            Assert.Equal("A", name);
            // The checksum digits now read '5','5', which is 0x55 and no longer matches 0x65.
            frame[3] = 0x35;
            Assert.False(DeviceInfoParser.ParseDeviceName(frame, out _));
        }

        [Fact]
        public void ANocturnalPacketShorterThanItsCountIsRefused()
        {
            // 36 bytes hold three 7-byte records from index 15; byte 1 claims four.
            var packet = new List<byte>(new byte[36]) { [1] = 4 };
            // Four records would need 15 + 4 × 7 = 43 bytes, more than the 36 given.
            Assert.False(DataParser.ParseNocturnalData(packet, out _));
            packet[1] = 3;
            Assert.True(DataParser.ParseNocturnalData(packet, out NocturnalData nocturnal));
            Assert.Equal(3, nocturnal.data.Count);
        }
    }
}
