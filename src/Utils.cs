/*
 * Computes an MSB-first 8-bit CRC over the first len bytes of an array.
 */
namespace AgvServer
{
    internal static class Utils
    {
        /// <summary>
        /// CRC-8 校验（多项式 0x07，初值 0）
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="len">参与校验的字节数</param>
        public static byte CheckCodeCRC(byte[] data, int len)
        {
            byte crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    // For the single byte 0x01, seven rounds shift it up to 0x80; the eighth round
                    // drops that bit and XORs in 0x07, giving 0x07.
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
                }
            }
            return crc;
        }
    }
}
