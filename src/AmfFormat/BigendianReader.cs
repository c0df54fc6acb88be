/*
 * Reads big-endian integers, doubles and 16-bit-length-prefixed UTF-8 strings from a wrapped
 * stream. Each number's bytes are reversed into a shared buffer before BitConverter reads them,
 * which matches a little-endian host. Every read except ReadByte first checks Position against
 * Length, so the stream must be seekable, and at the end it returns 0 or "".
 */
using System;
using System.IO;
using System.Text;

namespace NetMonitor.AmfFormat
{
    // ビッグエンディアンでバイナリに書かれている数値を読む
    class BigendianReader : IDisposable
    {
        public readonly Stream BaseStream;
        /// <summary>
        /// Scratch buffer shared by every numeric read, so one reader serves one caller at a time.
        /// </summary>
        byte[] numBuf = new byte[8];

        public BigendianReader(Stream st)
        {
            BaseStream = st;
        }

        public int ReadByte()
        {
            return BaseStream.ReadByte();
        }

        public ushort ReadUInt16()
        {
            // The end check happens only before the first byte. A stream that ends mid-value still
            // returns a number built from the partial read.
            if (BaseStream.Position >= BaseStream.Length) return 0;
            numBuf[1] = (byte)BaseStream.ReadByte();
            numBuf[0] = (byte)BaseStream.ReadByte();
            return BitConverter.ToUInt16(numBuf, 0);
        }

        public uint ReadUInt32()
        {
            if (BaseStream.Position >= BaseStream.Length) return 0;
            numBuf[3] = (byte)BaseStream.ReadByte();
            numBuf[2] = (byte)BaseStream.ReadByte();
            numBuf[1] = (byte)BaseStream.ReadByte();
            numBuf[0] = (byte)BaseStream.ReadByte();
            return BitConverter.ToUInt32(numBuf, 0);
        }

        public double ReadDouble()
        {
            if (BaseStream.Position >= BaseStream.Length) return 0;
            byte[] tmpBuf = new byte[8];
            BaseStream.Read(tmpBuf, 0, 8);
            for (int i = 0; i < 8; i++)
            {
                numBuf[i] = tmpBuf[7 - i];
            }
            return BitConverter.ToDouble(numBuf, 0);
        }

        public string ReadString()
        {
            if (BaseStream.Position >= BaseStream.Length) return "";
            // The length is 16 bits, so one string holds at most 65535 bytes, and a zero length
            // gives "" without reading further.
            ushort len = ReadUInt16();
            if (len == 0) return "";

            byte[] str = new byte[len];
            BaseStream.Read(str, 0, len);
            return System.Text.Encoding.UTF8.GetString(str);
        }

        /// <summary>
        /// Disposing the reader also disposes the wrapped stream.
        /// </summary>
        public void Dispose()
        {
            if (BaseStream != null)
                BaseStream.Dispose();
        }
    }
}
