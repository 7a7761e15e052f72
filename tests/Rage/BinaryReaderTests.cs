/*
 * Checks the byte-order-aware BinaryReader wrapper on a small buffer, in both little-endian and
 * big-endian mode.
 */
using System.IO;
using Xunit;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace Tests.Rage
{
    public class BinaryReaderTests
    {
        /// <summary>
        /// Four bytes for one uint, two zero-terminated strings, then a single 0xFF byte.
        /// </summary>
        private static readonly byte[] Data = { 0x01, 0x02, 0x03, 0x04, (byte)'a', (byte)'b', 0, (byte)'c', 0, 0xFF };

        [Theory]
        [InlineData(false, 0x04030201u)]
        [InlineData(true, 0x01020304u)]
        public void ReadsValuesInEitherByteOrder(bool bigEndian, uint expected)
        {
            var reader = new BinaryReader(new MemoryStream(Data), bigEndian);

            // Little-endian reads 01 02 03 04 as 0x04030201 and big-endian as 0x01020304; the
            // strings and the last byte read the same either way.
            Assert.Equal(expected, reader.ReadUInt());
            Assert.Equal("ab", reader.ReadCString());
            Assert.Equal("c", reader.ReadCString());
            Assert.Equal(0xFF, reader.ReadByte());
            Assert.Equal(-1, reader.BinReader.PeekChar());
            reader.Seek(0, SeekOrigin.Begin);
            Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadBytes(3, false));
            reader.Seek(-3, SeekOrigin.Current);
            // With the flag set, ReadBytes reverses the bytes only in big-endian mode.
            Assert.Equal(bigEndian ? new byte[] { 3, 2, 1 } : new byte[] { 1, 2, 3 }, reader.ReadBytes(3, true));
        }
    }
}
