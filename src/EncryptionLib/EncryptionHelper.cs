using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace ELLATRO.EncryptionLib
{
    /// <summary>
    /// Reads .dl files. A .dl file is masked byte by byte with the XOR mask, byte i of the file
    /// with mask byte i % 256. Unmasked, it is:
    ///   16 bytes  device name, ASCII, padded with NUL
    ///   uint32    DSP revision, little-endian (shown as six hex digits)
    ///   uint32    data count N, little-endian
    ///   N bytes   DSP image
    /// and nothing after the image.
    /// </summary>
    public static class EncryptionHelper
    {
        #region private member
        private const int HeaderLength = 24;
        private static byte[] m_XorMask;
        #endregion

        /// <summary>
        /// Builds the 256-byte XOR mask from a linear congruential sequence.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeXorMask()
        {
            byte[] mask = new byte[256];
            uint seed = 0x2545F491;
            for (int i = 0; i < mask.Length; i++)
            {
                seed = seed * 1103515245 + 12345;
                mask[i] = (byte)(seed >> 16);
            }
            m_XorMask = mask;
        }

        /// <summary>
        /// Unmasks a .dl file into its revision, data count, data and device name. On failure it
        /// returns false and device holds the message to show.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DecryptFileToData(string fileName, out string revision, out int dataCount, out List<byte> datas, out string device)
        {
            revision = string.Empty;
            dataCount = 0;
            datas = new List<byte>();
            if (!File.Exists(fileName))
            {
                device = "File not found: " + fileName;
                return false;
            }
            List<byte> plain;
            EncryptData(new List<byte>(File.ReadAllBytes(fileName)), out plain);
            if (plain.Count < HeaderLength)
            {
                device = Path.GetFileName(fileName) + ": the file is too short.";
                return false;
            }
            byte[] header = plain.GetRange(0, HeaderLength).ToArray();
            dataCount = BitConverter.ToInt32(header, 20);
            if (dataCount < 0 || plain.Count - HeaderLength != dataCount)
            {
                device = Path.GetFileName(fileName) + ": the data count does not match the file length.";
                return false;
            }
            device = Encoding.ASCII.GetString(header, 0, 16).TrimEnd('\0');
            revision = BitConverter.ToUInt32(header, 16).ToString("X6");
            datas = plain.GetRange(HeaderLength, dataCount);
            return true;
        }

        /// <summary>
        /// Masks (or, applied again, unmasks) a byte list with the XOR mask.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EncryptData(List<byte> datas, out List<byte> ciphertextDatas)
        {
            ciphertextDatas = new List<byte>(datas.Count);
            for (int i = 0; i < datas.Count; i++)
            {
                ciphertextDatas.Add((byte)(datas[i] ^ m_XorMask[i % m_XorMask.Length]));
            }
        }
    }
}
