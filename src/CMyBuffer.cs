/*
 * Serialises integers into a growing byte list high byte first, and reads them back from the same
 * list through a cursor that starts at zero and only moves forward; writes always append at the
 * end, whatever the read cursor's position.
 */
using System.Collections.Generic;

namespace AgvServer
{
    /// <summary>
    /// 字节缓冲区，高字节在前
    /// </summary>
    internal class CMyBuffer
    {
        private readonly List<byte> bytes = new List<byte>();
        private int pos;

        public CMyBuffer()
        {
        }
        public CMyBuffer(byte[] data)
        {
            bytes.AddRange(data);
        }
        public void WriteByte(byte value)
        {
            bytes.Add(value);
        }
        /// <summary>
        /// 写入 2 字节
        /// </summary>
        public void WriteWord(int value)
        {
            WriteByte((byte)(value >> 8));
            WriteByte((byte)value);
        }
        /// <summary>
        /// 写入 4 字节
        /// </summary>
        public void WriteInteger(long value)
        {
            WriteWord((int)(value >> 16));
            WriteWord((int)value);
        }
        public byte[] GetBytes()
        {
            return bytes.ToArray();
        }
        public int ReadByte()
        {
            return bytes[pos++];
        }
        public int ReadWord()
        {
            // C# evaluates operands left to right, so the first byte read becomes the high byte:
            // the bytes 0x12 then 0x34 give 0x1234.
            return (ReadByte() << 8) | ReadByte();
        }
        public int ReadInteger()
        {
            return (ReadWord() << 16) | ReadWord();
        }
    }
}
