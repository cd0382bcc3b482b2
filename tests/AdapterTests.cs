using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ELLATRO.CANopenFirmwareDownloader.AppMain;
using ELLATRO.CANopenHelper;
using Xunit;

namespace ELLATRO.CANopenFirmwareDownloader.Tests
{
    public class AdapterTests
    {
        private static bool TryCheck(MainForm form, int row)
        {
            ItemCheckEventArgs check = new ItemCheckEventArgs(row, CheckState.Checked, CheckState.Unchecked);
            Ui.Call(form, "lvwDevice_ItemCheck", null, check);
            return check.NewValue == CheckState.Checked;
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(1, 7)]
        [InlineData(2, 1)]
        public void Open_ScansAndLocksTheAdapter_CloseUnlocksIt(int adapter, int bitRate)
        {
            Ui.OnOwnThread(() =>
            {
                List<string> messages = new List<string>();
                MainForm form = Ui.OpenAdapter(adapter, bitRate, messages);
                FirmwareDownloader downloader = Ui.Get<FirmwareDownloader>(form, "m_FirmwareDownloader");
                Assert.Equal(new[] { "Open Adapter Successfully!" }, messages);
                Assert.True(downloader.IsOpen);
                Assert.Equal(3, Ui.Rows(form).Count);
                Assert.False(Ui.Get<ComboBox>(form, "cmbDeviceList").Enabled);
                Assert.False(Ui.Get<ComboBox>(form, "cmbBitRate").Enabled);

                Ui.Click(form, "btnCloseCan_Click");
                Assert.False(downloader.IsOpen);
                Assert.True(Ui.Get<ComboBox>(form, "cmbDeviceList").Enabled);
                Assert.True(Ui.Get<Button>(form, "btnOpenCan").Enabled);
                form.Close();
            });
        }

        [Theory]
        [InlineData(1, "PCAN_USBBUS2 (0x52)")]
        [InlineData(2, "USBCAN_2E_U (0x15)")]
        public void Open_WithoutThatAdapter_SaysItFailed(int adapter, string channel)
        {
            Ui.OnOwnThread(() =>
            {
                MainForm form = Ui.ShowMainForm();
                Ui.Get<ComboBox>(form, "cmbDeviceList").SelectedIndex = adapter;
                Ui.Get<ComboBox>(form, "cmbChannelList").SelectedIndex = Ui.Get<ComboBox>(form, "cmbChannelList").FindStringExact(channel);
                Assert.Equal(new[] { "Open Adapter failed!" }, Ui.Answering(() => Ui.Click(form, "btnOpenCan_Click")));
                Assert.False(Ui.Get<FirmwareDownloader>(form, "m_FirmwareDownloader").IsOpen);
                Assert.Empty(Ui.Rows(form));
                form.Close();
            });
        }

        [Fact]
        public void Exit_IsRefusedWhileProgramming_ThenClosesTheAdapter()
        {
            Ui.OnOwnThread(() =>
            {
                MainForm form = Ui.OpenAdapter(0, 0, new List<string>());
                FirmwareDownloader downloader = Ui.Get<FirmwareDownloader>(form, "m_FirmwareDownloader");

                form.m_IsDownloading = true;
                Assert.Single(Ui.Answering(() => Ui.Click(form, "btnClose_Click")));
                Assert.True(form.Visible);
                Assert.True(downloader.IsOpen);

                form.m_IsDownloading = false;
                Ui.Click(form, "btnClose_Click");
                Assert.False(form.Visible);
                Assert.False(downloader.IsOpen);
            });
        }

        [Fact]
        public void Scan_ListsKnownDrives_AndOnlyNewArmOnesCanBeChecked()
        {
            Ui.OnOwnThread(() =>
            {
                MainForm form = Ui.OpenAdapter(0, 0, new List<string>());
                Ui.Click(form, "btnScan_Click");
                Assert.Equal(new[] { "1|2|ED-4A10-CO|091100|091200", "2|5|ED-8A20-CO|090500|090600", "3|A|EM-2A05-CO|091000|091000.x" }, Ui.Rows(form));

                // MainForm's rule, as lvwDevice_ItemCheck applies it. (Mono 6.8's ListView ignores
                // the NewValue it sets, so there the boxes themselves do not follow it.)
                Assert.Equal(new[] { true, false, true }, Enumerable.Range(0, 3).Select(row => TryCheck(form, row)));
                form.m_IsDownloading = true;
                Assert.False(TryCheck(form, 0));
                form.m_IsDownloading = false;
                form.Close();
            });
        }
    }
}
