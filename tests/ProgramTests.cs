/*
 * Checks firmware programming two ways: one test loads a file and presses Program through
 * MainForm's private handlers, and the other calls FirmwareDownloader directly on the ZLG adapter.
 * The tests read revisions back from the scanned drives on the simulated bus. The second test runs
 * one downloader twice, so it clears the stop flag between the runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ELLATRO.CANopenFirmwareDownloader.AppMain;
using ELLATRO.CANopenFirmwareDownloader.DAL;
using ELLATRO.CANopenHelper;
using Xunit;

namespace ELLATRO.CANopenFirmwareDownloader.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Program_WritesTheFirmware_AndTheRowsShowTheNewRevisions()
        {
            // MainForm closes its thread's message loop, so the form is shown and closed on a
            // thread of its own.
            Ui.OnOwnThread(() =>
            {
                // Adapter 1 is PEAK in OpenAdapter's mapping, and opening it scans the bus into
                // lvwDevice.
                MainForm form = Ui.OpenAdapter(1, 2, new List<string>());
                FirmwareDownloader downloader = Ui.Get<FirmwareDownloader>(form, "m_FirmwareDownloader");
                string path = FirmwareFileTests.WriteFile("program.mex", FirmwareFileTests.MexFile(0x091500, new byte[40], 0x091600, 0x08000000, new byte[33]));
                int dataCount;
                byte fileType;
                string dspRev, armRev, message;
                List<byte> dsp;
                Dictionary<uint, List<byte>> arm;

                // What btnLoadFirmware_Click keeps once its file dialog has given the file.
                Assert.True(downloader.LoadMexFile(path, out dataCount, out fileType, out dspRev, out dsp, out armRev, out arm, out message));
                Ui.Set(form, "m_DSPDataFrames", dsp);
                Ui.Set(form, "m_ARMDataFrames", arm);
                Ui.Get<TextBox>(form, "txtFirmwareFile").Text = path;
                Ui.Get<TextBox>(form, "txtDSPFirmwareRev").Text = dspRev;
                Ui.Get<TextBox>(form, "txtARMFirmwareRev").Text = armRev;
                ListView list = Ui.Get<ListView>(form, "lvwDevice");
                // Rows 0 and 2 are nodes 0x02 and 0x0A, so node 0x05 in row 1 is left
                // unprogrammed.
                list.Items[0].Checked = true;
                list.Items[2].Checked = true;
                Assert.True(Ui.Get<Button>(form, "btnProgram").Enabled);

                Ui.Click(form, "btnProgram_Click");
                // The checked rows now end with the 091500 and 091600 given to MexFile. Node 0x05
                // keeps 090500 and 090600.
                Assert.Equal(new[] { "1|2|ED-4A10-CO|091500|091600", "2|5|ED-8A20-CO|090500|090600", "3|A|EM-2A05-CO|091500|091600" }, Ui.Rows(form));
                // The status shows the last node in the run.
                Assert.Equal("Node 0x0A programmed successfully", Ui.Get<TextBox>(form, "txtStatus").Text);
                Assert.True(Ui.Get<Button>(form, "btnProgram").Visible);
                form.Close();
            });
        }

        [Fact]
        public void Stop_FromAProgressEvent_EndsTheRunBeforeTheNextDrive_AndSilenceIsAFailure()
        {
            FirmwareDownloader downloader = new FirmwareDownloader(EnumAdapter.ZLG);
            downloader.DriveModelsTable = new DriveModels().GetDriveModelsList();
            Assert.True(downloader.Open());
            List<DriveRevisionInfo> drives = downloader.Scan(1, 10, false);
            List<string> statuses = new List<string>();
            downloader.StatusChanged += (sender, e) => statuses.Add(e.Status);
            // The handler sets StopDownload on the second progress report. Using |= keeps the flag
            // set on later reports.
            downloader.CurrentProgressChanged += (sender, e) => downloader.StopDownload |= e.Progress == 2;
            downloader.NodeIDArray = new[] { drives[0], drives[2] };
            downloader.DSPDataFrames = new List<byte>(new byte[50]);
            downloader.DSPFirmwareRev = "091500";

            downloader.DownloadFirmware();
            // Only two statuses arrive, and CurrentIDIndex stays 0, so the run ended on the first
            // chosen drive. A rescan shows all revisions unchanged.
            Assert.Equal(new[] { "Start programming node 0x02", "Programming stopped at node 0x02" }, statuses);
            Assert.Equal(0, downloader.CurrentIDIndex);
            Assert.Equal(new[] { "091100", "090500", "091000" }, downloader.Scan(1, 10, false).Select(d => d.DSPAppRev));

            // The flag stays set after the stopped run, so it is cleared before the next run.
            downloader.StopDownload = false;
            // Node 7 was not among the scanned drives, so nothing answers it.
            downloader.NodeIDArray = new[] { new DriveRevisionInfo { NodeID = 7 } };
            downloader.DownloadFirmware();
            Assert.Equal("Node 0x07 failed: time-out, the drive did not answer", statuses.Last());
            downloader.Close();
        }
    }
}
