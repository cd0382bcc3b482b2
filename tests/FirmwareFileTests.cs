using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using ELLATRO.CANopenFirmwareDownloader.AppMain;
using ELLATRO.CANopenHelper;
using ELLATRO.EncryptionLib;
using Xunit;

namespace ELLATRO.CANopenFirmwareDownloader.Tests
{
    public class FirmwareFileTests
    {
        internal static string WriteFile(string name, byte[] bytes)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// A .mex file with one ARM block, in the layout LoadMexFile describes.
        /// </summary>
        internal static byte[] MexFile(uint dspRev, byte[] dsp, uint armRev, uint address, byte[] arm)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)3);
            writer.Write(dspRev);
            writer.Write(dsp.Length);
            writer.Write(dsp);
            writer.Write(armRev);
            writer.Write(1);
            writer.Write(address);
            writer.Write(arm.Length);
            writer.Write(arm);
            return stream.ToArray();
        }

        private static byte[] DlFile(int dataCount, byte[] data)
        {
            List<byte> plain = new List<byte>(Encoding.ASCII.GetBytes("DSP-TEST".PadRight(16, '\0')));
            plain.AddRange(BitConverter.GetBytes(0x091300));
            plain.AddRange(BitConverter.GetBytes(dataCount));
            plain.AddRange(data);
            List<byte> masked;
            EncryptionHelper.InitializeXorMask();
            EncryptionHelper.EncryptData(plain, out masked);
            return masked.ToArray();
        }

        private static string HexRecord(byte type, int address, params byte[] data)
        {
            byte[] record = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            byte checksum = (byte)(-record.Sum(b => b));
            return ":" + string.Concat(record.Concat(new[] { checksum }).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void DlFile_IsUnmaskedIntoItsHeaderAndData()
        {
            byte[] data = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();
            string revision, device;
            int dataCount;
            List<byte> datas;

            Assert.True(EncryptionHelper.DecryptFileToData(WriteFile("fw.dl", DlFile(10, data)), out revision, out dataCount, out datas, out device));
            Assert.Equal("091300", revision);
            Assert.Equal(10, dataCount);
            Assert.Equal(data, datas);
            Assert.Equal("DSP-TEST", device);
        }

        [Fact]
        public void MexFile_GivesTheDspImage_TheArmBlocks_AndBothRevisions()
        {
            string path = WriteFile("fw.mex", MexFile(0x091500, new byte[] { 1, 2, 3 }, 0x091600, 0x08004000, new byte[] { 9, 8 }));
            int dataCount;
            byte fileType;
            string dspRev, armRev, message;
            List<byte> dsp;
            Dictionary<uint, List<byte>> arm;

            Assert.True(new FirmwareDownloader(EnumAdapter.Kvaser).LoadMexFile(path, out dataCount, out fileType, out dspRev, out dsp, out armRev, out arm, out message));
            Assert.Equal(3, dataCount);
            Assert.Equal(3, fileType);
            Assert.Equal("091500", dspRev);
            Assert.Equal(new byte[] { 1, 2, 3 }, dsp);
            Assert.Equal("091600", armRev);
            Assert.Equal(new byte[] { 9, 8 }, arm[0x08004000]);
        }

        [Fact]
        public void HexFile_GivesOneBlockPerContiguousRun_AndTheRevisionFromItsName()
        {
            string path = Path.Combine(Path.GetTempPath(), "drive_091200.hex");
            File.WriteAllLines(path, new[]
            {
                HexRecord(0x04, 0, 0x08, 0x00),
                HexRecord(0x00, 0x0000, 1, 2, 3, 4),
                HexRecord(0x00, 0x0004, 5, 6),
                HexRecord(0x02, 0, 0x01, 0x00),
                HexRecord(0x00, 0x0010, 0xAA),
                HexRecord(0x01, 0),
            });
            string revision, message;
            Dictionary<uint, List<byte>> blocks;

            Assert.True(new FirmwareDownloader(EnumAdapter.Kvaser).LoadHexFile(path, out revision, out blocks, out message));
            Assert.Equal("091200", revision);
            Assert.Equal(new uint[] { 0x08000000, 0x00001010 }, blocks.Keys);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, blocks[0x08000000]);
            Assert.Equal(new byte[] { 0xAA }, blocks[0x00001010]);
        }

        [Fact]
        public void BrokenFiles_AreRefusedWithTheirMessage()
        {
            FirmwareDownloader downloader = new FirmwareDownloader(EnumAdapter.Kvaser);
            string revision, message, device, armRev;
            int count;
            byte fileType;
            List<byte> data;
            Dictionary<uint, List<byte>> blocks;
            string goodRecord = HexRecord(0x00, 0, 1, 2);

            File.WriteAllLines(Path.Combine(Path.GetTempPath(), "bad.hex"), new[] { goodRecord.Substring(0, goodRecord.Length - 1) + "0", HexRecord(0x01, 0) });
            Assert.False(downloader.LoadHexFile(Path.Combine(Path.GetTempPath(), "bad.hex"), out revision, out blocks, out message));
            Assert.Contains("line 1", message);

            File.WriteAllLines(Path.Combine(Path.GetTempPath(), "bad.hex"), new[] { goodRecord, HexRecord(0x05, 0, 0, 0, 0, 0) });
            Assert.False(downloader.LoadHexFile(Path.Combine(Path.GetTempPath(), "bad.hex"), out revision, out blocks, out message));
            Assert.Contains("line 2", message);

            File.WriteAllLines(Path.Combine(Path.GetTempPath(), "bad.hex"), new[] { goodRecord });
            Assert.False(downloader.LoadHexFile(Path.Combine(Path.GetTempPath(), "bad.hex"), out revision, out blocks, out message));
            Assert.Contains("end-of-file", message);

            byte[] mex = MexFile(1, new byte[] { 1, 2, 3 }, 1, 0, new byte[] { 4, 5 });
            Assert.False(downloader.LoadMexFile(WriteFile("bad.mex", mex.Take(mex.Length - 1).ToArray()), out count, out fileType, out revision, out data, out armRev, out blocks, out message));
            Assert.Contains("too short", message);
            Assert.False(downloader.LoadMexFile(WriteFile("bad.mex", mex.Concat(new byte[1]).ToArray()), out count, out fileType, out revision, out data, out armRev, out blocks, out message));
            Assert.Contains("after the last ARM block", message);

            Assert.False(EncryptionHelper.DecryptFileToData(WriteFile("bad.dl", DlFile(11, new byte[10])), out revision, out count, out data, out device));
            Assert.Contains("data count", device);
            Assert.False(EncryptionHelper.DecryptFileToData(Path.Combine(Path.GetTempPath(), "missing.dl"), out revision, out count, out data, out device));
            Assert.Contains("not found", device);
        }

        [Fact]
        public void LoadingABrokenFile_KeepsTheFileLoadedBefore()
        {
            Ui.OnOwnThread(() =>
            {
                MainForm form = Ui.ShowMainForm();
                string good = WriteFile("good.mex", MexFile(0x091500, new byte[] { 1, 2, 3 }, 0x091600, 0, new byte[] { 4 }));
                string bad = WriteFile("broken.mex", new byte[] { 3, 0, 0 });

                Assert.Empty(Ui.Answering(() => Ui.Click(form, "btnLoadFirmware_Click"), good));
                Assert.Single(Ui.Answering(() => Ui.Click(form, "btnLoadFirmware_Click"), bad));
                Assert.Equal(good, Ui.Get<TextBox>(form, "txtFirmwareFile").Text);
                Assert.Equal(new byte[] { 1, 2, 3 }, Ui.Get<List<byte>>(form, "m_DSPDataFrames"));
                Assert.Equal("091500", Ui.Get<TextBox>(form, "txtDSPFirmwareRev").Text);
                form.Close();
            });
        }
    }
}
