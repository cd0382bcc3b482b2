/*
 * Checks what MainForm's load and adapter choice do to the window. Loading fills the shared
 * AppSettings.DriveModelsTable from the drive model file. If that file is missing or holds no
 * models, one message box appears and the table stays null. Choosing an adapter refills the
 * channel list.
 */
using System;
using System.IO;
using System.Windows.Forms;

using ELLATRO.CANopenFirmwareDownloader.AppMain;
using ELLATRO.CANopenFirmwareDownloader.DAL;
using ELLATRO.ControlHelper;
using Xunit;

namespace ELLATRO.CANopenFirmwareDownloader.Tests
{
    public class StartTests
    {
        [Fact]
        public void Load_KeepsTheDriveModelTable()
        {
            Ui.OnOwnThread(() =>
            {
                // The static table is cleared so the test sees what this load stored, not a table
                // left by an earlier test.
                AppSettings.DriveModelsTable = null;
                MainForm form = Ui.ShowMainForm();
                Assert.Equal(3, AppSettings.DriveModelsTable.Rows.Count);
                Assert.Equal("ED-4A10-CO", AppSettings.DriveModelsTable.Rows[0]["PartNumber"]);
                Assert.Equal(0, Ui.Get<ComboBox>(form, "cmbBitRate").SelectedIndex);
                form.Close();
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Load_WithoutDriveModels_ShowsNoMotorData(bool emptyFile)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DriveModels.FileName);
            // The real file is moved aside and put back in the finally block, so later tests still
            // find it.
            File.Move(path, path + ".saved");
            try
            {
                if (emptyFile)
                {
                    // With true the file exists but holds no models. With false no file exists at
                    // all.
                    File.WriteAllText(path, "<DriveModels />");
                }
                Ui.OnOwnThread(() =>
                {
                    AppSettings.DriveModelsTable = null;
                    MainForm form = null;
                    // Answering closes the message box and returns its text. The form is then
                    // closed outside that call.
                    Assert.Equal(new[] { "0 Motor Data!" }, Ui.Answering(() => form = Ui.ShowMainForm()));
                    Assert.Null(AppSettings.DriveModelsTable);
                    form.Close();
                });
            }
            finally
            {
                File.Delete(path);
                File.Move(path + ".saved", path);
            }
        }

        [Fact]
        public void ChoosingTheAdapter_ListsItsChannels()
        {
            Ui.OnOwnThread(() =>
            {
                MainForm form = Ui.ShowMainForm();
                ComboBox devices = Ui.Get<ComboBox>(form, "cmbDeviceList");
                ComboBox channels = Ui.Get<ComboBox>(form, "cmbChannelList");

                devices.SelectedIndex = 1;
                Assert.Equal(28, channels.Items.Count);
                Assert.Equal("PCAN_USBBUS1 (0x51)", channels.Text);
                // The item's value 81 is the decimal form of the 0x51 shown in its text.
                Assert.Equal("81", ((ComboBoxItem)channels.SelectedItem).Value);

                devices.SelectedIndex = 2;
                Assert.Equal(36, channels.Items.Count);
                Assert.Equal("USBCAN2_2A (0x04)", channels.Text);

                // Index 0 is Kvaser. It lists no channels and disables the list, but Open stays
                // enabled.
                devices.SelectedIndex = 0;
                Assert.Empty(channels.Items);
                Assert.False(channels.Enabled);
                Assert.True(Ui.Get<Button>(form, "btnOpenCan").Enabled);
                form.Close();
            });
        }
    }
}
