using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// The .mex and .hex readers. Each returns false, with the text to show in its last out
    /// value, for a file it cannot read.
    /// </summary>
    public partial class FirmwareDownloader
    {
        #region mex file
        /// <summary>
        /// A .mex file holds a DSP image and ARM blocks with both revisions, all numbers
        /// little-endian, and nothing after the last block:
        ///   byte      file type
        ///   uint32    DSP revision (0 = none)
        ///   uint32    DSP data count N
        ///   N bytes   DSP image
        ///   uint32    ARM revision (0 = none)
        ///   uint32    ARM block count M
        ///   M times:  uint32 start address, uint32 length L, L bytes
        /// Revisions are returned as six hex digits, or empty for 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LoadMexFile(string fileName, out int dataCount, out byte fileType, out string dspFirmwareRev, out List<byte> dspDataFrames, out string armFirmwareRev, out Dictionary<uint, List<byte>> armDataFrames, out string message)
        {
            dataCount = 0;
            fileType = 0;
            dspFirmwareRev = string.Empty;
            armFirmwareRev = string.Empty;
            dspDataFrames = new List<byte>();
            armDataFrames = new Dictionary<uint, List<byte>>();
            message = string.Empty;
            if (!File.Exists(fileName))
            {
                message = "File not found: " + fileName;
                return false;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(fileName))))
            {
                try
                {
                    fileType = reader.ReadByte();
                    dspFirmwareRev = RevisionText(reader.ReadUInt32());
                    dspDataFrames.AddRange(ReadBlock(reader, reader.ReadUInt32()));
                    dataCount = dspDataFrames.Count;
                    armFirmwareRev = RevisionText(reader.ReadUInt32());
                    for (uint blocks = reader.ReadUInt32(); blocks > 0; blocks--)
                    {
                        uint address = reader.ReadUInt32();
                        armDataFrames[address] = new List<byte>(ReadBlock(reader, reader.ReadUInt32()));
                    }
                }
                catch (EndOfStreamException)
                {
                    message = Path.GetFileName(fileName) + ": the file is too short.";
                    return false;
                }
                if (reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    message = Path.GetFileName(fileName) + ": unexpected data after the last ARM block.";
                    return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ReadBlock(BinaryReader reader, uint count)
        {
            if (count > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new EndOfStreamException();
            }
            return reader.ReadBytes((int)count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string RevisionText(uint revision)
        {
            return revision == 0 ? string.Empty : revision.ToString("X6");
        }
        #endregion

        #region hex file
        /// <summary>
        /// Reads an Intel HEX file (records 00 data, 01 end of file, 02 extended segment address,
        /// 04 extended linear address; checksums checked). Each run of contiguous data becomes
        /// one ARM block keyed by its start address. The ARM revision is the six hex digits that
        /// end the file name (drive_091200.hex gives "091200"), else empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LoadHexFile(string fileName, out string armFirmwareRev, out Dictionary<uint, List<byte>> armDataFrames, out string message)
        {
            Match revision = Regex.Match(Path.GetFileNameWithoutExtension(fileName), "[0-9A-Fa-f]{6}$");
            armFirmwareRev = revision.Success ? revision.Value.ToUpper() : string.Empty;
            armDataFrames = new Dictionary<uint, List<byte>>();
            message = string.Empty;
            if (!File.Exists(fileName))
            {
                message = "File not found: " + fileName;
                return false;
            }

            string[] lines = File.ReadAllLines(fileName);
            uint baseAddress = 0;
            uint blockStart = 0;
            List<byte> block = null;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0)
                {
                    continue;
                }
                byte[] record = ParseHexRecord(lines[i].Trim());
                if (record == null)
                {
                    message = string.Format("{0}: bad record or checksum in line {1}.", Path.GetFileName(fileName), i + 1);
                    return false;
                }
                uint address = baseAddress + (uint)(record[1] << 8 | record[2]);
                switch (record[3])
                {
                    case 0x00:
                        if (block == null || blockStart + block.Count != address)
                        {
                            block = new List<byte>();
                            blockStart = address;
                            armDataFrames[address] = block;
                        }
                        block.AddRange(new ArraySegment<byte>(record, 4, record[0]));
                        break;
                    case 0x01:
                        return true;
                    case 0x02:
                        baseAddress = (uint)(record[4] << 8 | record[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = (uint)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
            message = Path.GetFileName(fileName) + ": the end-of-file record is missing.";
            return false;
        }

        /// <summary>
        /// Turns ":LLAAAATTDD..CC" into its bytes, or null when the line is not a record of a
        /// known type, its length is wrong or its checksum does not add up to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ParseHexRecord(string line)
        {
            if (!Regex.IsMatch(line, "^:([0-9A-Fa-f]{2}){5,}$"))
            {
                return null;
            }
            byte[] record = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
                sum += record[i];
            }
            bool typeFits = record[3] == 0x00 || record[3] == 0x01 || ((record[3] == 0x02 || record[3] == 0x04) && record[0] == 2);
            return sum == 0 && record.Length == record[0] + 5 && typeFits ? record : null;
        }
        #endregion
    }
}
