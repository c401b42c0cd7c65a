using System;
using System.IO;

using CPDev.ConfigManager;

namespace ProcDCP
{
    /// <summary>
    /// Project verification. CRC16 algorithm (8005).
    /// </summary>
    public class CRCUtils
    {
        /// <summary>
        /// Calculates CRC16 of file contents
        /// </summary>
        /// <param name="fileName">Full path of source file</param>
        /// <returns>CRC for given file</returns>
        public static ushort CalculateCRC(string fileName)
        {
            // A missing file returns 0, which cannot be told apart from a computed CRC of 0.
            if (!File.Exists(fileName)) return 0;

            BinaryReader sr = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

            // Under this configuration an odd-length file is padded with one zero byte, so a
            // 5-byte file is checked as 6 bytes ending in 0.
            bool MagicFitSize = false;
            if (ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 0) == 2)
            {
                if (ConfigManager.ROM.gCPDevRootConst.StartsWith("PAL"))
                    MagicFitSize = true;
            }

            bool adjusted = false;
            long fileSize = sr.BaseStream.Length;
            if (MagicFitSize && fileSize % 2 != 0) { fileSize++; adjusted = true; }

            byte[] contents = new byte[fileSize];
            int nread = sr.Read(contents, 0, contents.Length);
            sr.Close();

            if (adjusted) { contents[fileSize - 1] = 0; nread++; }

            return CalculateMemoryCRC(contents, 0, nread);
        }

        /// <summary>
        /// Calculates CRC16 for given portion of memory.
        /// </summary>
        /// <param name="contents">Source buffer</param>
        /// <param name="from">From index</param>
        /// <param name="count">Index to stop before</param>
        /// <returns>CRC calculated for given buffer</returns>
        public static ushort CalculateMemoryCRC(byte[] contents, int from, int count)
        {
            // The initial value is 0xFFFF, with the reflected polynomial 0xA001 (0x8005
            // bit-reversed) processed LSB first and no final XOR, which is the CRC-16/MODBUS
            // parameter set.
            ushort crc = 0xffff;

            // count is an exclusive end index, not a length. Bytes from "from" up to count-1 are
            // processed.
            for (int i = from; i < count; i++)
            {
                crc = crc16_update(crc, contents[i]);
            }

            return crc;
        }

        /// <summary>
        /// Updates CRC with one byte.
        /// </summary>
        /// <param name="crc">Old CRC</param>
        /// <param name="a">byte to update</param>
        /// <returns>New CRC</returns>
        private static ushort crc16_update(ushort crc, byte a)
        {
            int i;

            crc ^= a;
            for (i = 0; i < 8; ++i)
            {
                if ((crc & 1) != 0)
                    crc = (ushort)((crc >> 1) ^ 0xA001);
                else
                    crc = (ushort)(crc >> 1);
            }

            return crc;
        }

    }
}
