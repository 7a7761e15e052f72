using System;
using System.IO;
using System.Text;

namespace rage.ToolLib.Reader
{
    /// <summary>
    /// Reads values from a stream written in either byte order. Multi-byte values are swapped when
    /// the stream's order differs from this machine's.
    /// </summary>
    public class BinaryReader
    {
        private readonly Stream m_stream;
        private readonly bool m_swap;

        public BinaryReader(Stream stream, bool isBigEndian)
        {
            m_stream = stream;
            m_swap = isBigEndian == BitConverter.IsLittleEndian;
            BinReader = new System.IO.BinaryReader(stream, Encoding.ASCII);
        }

        /// <summary>
        /// A plain reader on the same stream, for calls such as PeekChar.
        /// </summary>
        public System.IO.BinaryReader BinReader { get; private set; }

        public byte ReadByte()
        {
            int value = m_stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)value;
        }

        /// <summary>
        /// Reads count bytes; with swapEndianness set they are reversed when the stream's byte
        /// order differs from this machine's. Raw data is read with it unset.
        /// </summary>
        public byte[] ReadBytes(int count, bool swapEndianness)
        {
            byte[] bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = m_stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            if (swapEndianness && m_swap)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public uint ReadUInt()
        {
            return BitConverter.ToUInt32(ReadBytes(4, true), 0);
        }

        /// <summary>
        /// Reads an ASCII string up to its NUL terminator, which is consumed and not returned.
        /// </summary>
        public string ReadCString()
        {
            StringBuilder builder = new StringBuilder();
            for (byte b = ReadByte(); b != 0; b = ReadByte())
            {
                builder.Append((char)b);
            }
            return builder.ToString();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return m_stream.Seek(offset, origin);
        }
    }
}
