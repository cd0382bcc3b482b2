/*
 * Main window of a CANopen firmware download tool. The user picks an adapter, channel and bit
 * rate, then opens a FirmwareDownloader. Opening starts a scan of node IDs 1 to 127 that fills
 * lvwDevice. The user then loads a .dl, .mex or .hex firmware file and programs the checked
 * drives. The downloader reports status and progress through events; the handlers route them to
 * the UI thread and pump messages so the form stays responsive. Shared flags (m_IsDownloading,
 * m_SelectAll) and the m_IsArmApp list, which runs parallel to the list rows, decide which
 * controls are enabled and which rows may be checked; SetActionEnable recomputes button states
 * after each state change.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Runtime.CompilerServices;

using ELLATRO.ControlHelper;
using ELLATRO.WinControl;
using ELLATRO.CANopenHelper;
using ELLATRO.EncryptionLib;
using ELLATRO.CANopenFirmwareDownloader.DAL;
using ProgressChangedEventArgs = ELLATRO.CANopenHelper.ProgressChangedEventArgs;

namespace ELLATRO.CANopenFirmwareDownloader.AppMain
{
    public class MainForm : System.Windows.Forms.Form
    {
        #region delegate
        /// <summary>
        /// Signatures used with Control.Invoke to run the progress-bar setters on the UI thread
        /// when a downloader event arrives from another thread.
        /// </summary>
        private delegate void ProgressNumberSetter(XpProgressBar progressBar, int value);
        private delegate void ProgressTextSetter(XpProgressBar progressBar, string text);
        #endregion

        #region event delegate
        /// <summary>
        /// The six handlers below are attached to each new downloader in btnOpenCan_Click. Progress
        /// text and the total maximum and value go to prgTotal, the current maximum and value go to
        /// prgCurrent, and status text goes to txtStatus.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirmwareDownloader_ProgressTextChanged(object sender, StatusChangedEventArgs e)
        {
            // The progress text is shown inside the total bar, not the current one;
            // btnProgram_Click clears it once programming ends.
            SetCanOpenProgressText(prgTotal, e.Status);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirmwareDownloader_CurrentProgressMaximumChanged(object sender, ProgressChangedEventArgs e)
        {
            SetCanOpenProgressMax(prgCurrent, e.Progress);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirmwareDownloader_TotalProgressMaximumChanged(object sender, ProgressChangedEventArgs e)
        {
            SetCanOpenProgressMax(prgTotal, e.Progress);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirmwareDownloader_CurrentProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            SetCanOpenProgressValue(prgCurrent, e.Progress);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirmwareDownloader_TotalProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            SetCanOpenProgressValue(prgTotal, e.Progress);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirmwareDownloader_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            // SetStatus writes txtStatus directly without checking InvokeRequired, unlike the
            // progress setters.
            SetStatus(e.Status);
        }
        #endregion

        #region enum type
        /// <summary>
        /// Channel choices for the second adapter entry. cmbDeviceList_SelectedIndexChanged binds
        /// these into cmbChannelList, and btnOpenCan_Click turns the selected value into a byte
        /// with Convert.ToByte, so every value must fit in 0 to 255.
        /// </summary>
        public enum PCAN_DeviceType : int
        {
            [EnumDescription("PCAN_NONEBUS (0x00)")] PCAN_NONEBUS = 0x00, /* Undefined/default value for a PCAN bus */
            [EnumDescription("PCAN_ISABUS1 (0x21)")] PCAN_ISABUS1 = 0x21, /* PCAN-ISA interface, channel 1 */
            [EnumDescription("PCAN_ISABUS2 (0x22)")] PCAN_ISABUS2 = 0x22, /* PCAN-ISA interface, channel 2 */
            [EnumDescription("PCAN_ISABUS3 (0x23h)")] PCAN_ISABUS3 = 0x23, /* PCAN-ISA interface, channel 3 */
            [EnumDescription("PCAN_ISABUS4 (0x24)")] PCAN_ISABUS4 = 0x24, /* PCAN-ISA interface, channel 4 */
            [EnumDescription("PCAN_ISABUS5 (0x25)")] PCAN_ISABUS5 = 0x25, /* PCAN-ISA interface, channel 5 */
            [EnumDescription("PCAN_ISABUS6 (0x26)")] PCAN_ISABUS6 = 0x26, /* PCAN-ISA interface, channel 6 */
            [EnumDescription("PCAN_ISABUS7 (0x27)")] PCAN_ISABUS7 = 0x27, /* PCAN-ISA interface, channel 7 */
            [EnumDescription("PCAN_ISABUS8 (0x28)")] PCAN_ISABUS8 = 0x28, /* PCAN-ISA interface, channel 8 */
            [EnumDescription("PCAN_DNGBUS1 (0x31)")] PCAN_DNGBUS1 = 0x31, /* PCAN-Dongle/LPT interface, channel 1 */
            [EnumDescription("PCAN_PCIBUS1 (0x41)")] PCAN_PCIBUS1 = 0x41, /* PCAN-PCI interface, channel 1 */
            [EnumDescription("PCAN_PCIBUS2 (0x42)")] PCAN_PCIBUS2 = 0x42, /* PCAN-PCI interface, channel 2 */
            [EnumDescription("PCAN_PCIBUS3 (0x43)")] PCAN_PCIBUS3 = 0x43, /* PCAN-PCI interface, channel 3 */
            [EnumDescription("PCAN_PCIBUS4 (0x44)")] PCAN_PCIBUS4 = 0x44, /* PCAN-PCI interface, channel 4 */
            [EnumDescription("PCAN_PCIBUS5 (0x45)")] PCAN_PCIBUS5 = 0x45, /* PCAN-PCI interface, channel 5 */
            [EnumDescription("PCAN_PCIBUS6 (0x46)")] PCAN_PCIBUS6 = 0x46, /* PCAN-PCI interface, channel 6 */
            [EnumDescription("PCAN_PCIBUS7 (0x47)")] PCAN_PCIBUS7 = 0x47, /* PCAN-PCI interface, channel 7 */
            [EnumDescription("PCAN_PCIBUS8 (0x48)")] PCAN_PCIBUS8 = 0x48, /* PCAN-PCI interface, channel 8 */
            [EnumDescription("PCAN_USBBUS1 (0x51)")] PCAN_USBBUS1 = 0x51, /* PCAN-USB interface, channel 1 */
            [EnumDescription("PCAN_USBBUS2 (0x52)")] PCAN_USBBUS2 = 0x52, /* PCAN-USB interface, channel 2 */
            [EnumDescription("PCAN_USBBUS3 (0x53)")] PCAN_USBBUS3 = 0x53, /* PCAN-USB interface, channel 3 */
            [EnumDescription("PCAN_USBBUS4 (0x54)")] PCAN_USBBUS4 = 0x54, /* PCAN-USB interface, channel 4 */
            [EnumDescription("PCAN_USBBUS5 (0x55h)")] PCAN_USBBUS5 = 0x55, /* PCAN-USB interface, channel 5 */
            [EnumDescription("PCAN_USBBUS6 (0x56)")] PCAN_USBBUS6 = 0x56, /* PCAN-USB interface, channel 6 */
            [EnumDescription("PCAN_USBBUS7 (0x57)")] PCAN_USBBUS7 = 0x57, /* PCAN-USB interface, channel 7 */
            [EnumDescription("PCAN_USBBUS8 (0x58)")] PCAN_USBBUS8 = 0x58, /* PCAN-USB interface, channel 8 */
            [EnumDescription("PCAN_PCCBUS1 (0x61)")] PCAN_PCCBUS1 = 0x61, /* PCAN-PC Card interface, channel 1 */
            [EnumDescription("PCAN_PCCBUS2 (62h)")] PCAN_PCCBUS2 = 0x62, /* PCAN-PC Card interface, channel 2 */
        }

        /// <summary>
        /// Device-type choices for the third adapter entry, bound into cmbChannelList the same way.
        /// btnOpenCan_Click converts the selected value with Convert.ToByte, so values must stay
        /// within a byte.
        /// </summary>
        public enum ZLG_DeviceType : int
        {
            [EnumDescription("PCI5121 (0x01)")] PCI5121 = 1,
            [EnumDescription("PCI9810 (0x02)")] PCI9810 = 2,
            [EnumDescription("USBCAN1 (0x03)")] USBCAN1 = 3,
            [EnumDescription("USBCAN2_2A (0x04)")] USBCAN2 = 4,
            [EnumDescription("PCI9820 (0x05)")] PCI9820 = 5,
            [EnumDescription("CAN232 (0x06)")] CAN232 = 6,
            [EnumDescription("PCI5110 (0x07)")] PCI5110 = 7,
            [EnumDescription("CANLITE (0x08)")] CANLITE = 8,
            [EnumDescription("ISA9620 (0x09)")] ISA9620 = 9,
            [EnumDescription("ISA5420 (0x0A)")] ISA5420 = 10,
            [EnumDescription("PC104CAN (0x0B)")] PC104CAN = 11,
            [EnumDescription("CANETUDP (0x0C)")] CANETUDP = 12,
            [EnumDescription("DNP9810 (0x0D)")] DNP9810 = 13,
            [EnumDescription("PCI9840 (0x0E)")] PCI9840 = 14,
            [EnumDescription("PC104CAN2 (0x0F)")] PC104CAN2 = 15,
            [EnumDescription("PCI9820I (0x10)")] PCI9820I = 16,
            [EnumDescription("CANETTCP (0x11)")] CANETTCP = 17,
            [EnumDescription("PEC9920 (0x12)")] PEC9920 = 18,
            [EnumDescription("PCI5010U (0x13)")] PCI5010U = 19,
            [EnumDescription("USBCAN_E_U (0x14)")] USBCAN_E_U = 20,
            [EnumDescription("USBCAN_2E_U (0x15)")] USBCAN_2E_U = 21,
            [EnumDescription("PCI5020U (0x16)")] PCI5020U = 22,
            [EnumDescription("EG20T_CAN (0x17)")] EG20T_CAN = 23,
            [EnumDescription("PCIE9221 (0x18)")] PCIE9221 = 24,
            [EnumDescription("WIFICAN_TCP (0x19)")] WIFICAN_TCP = 25,
            [EnumDescription("WIFICAN_UDP (0x1A)")] WIFICAN_UDP = 26,
            [EnumDescription("PCIe9120 (0x1B)")] PCIe9120 = 27,
            [EnumDescription("PCIe9110 (0x1C)")] PCIe9110 = 28,
            [EnumDescription("PCIe9140 (0x1D)")] PCIe9140 = 29,
            [EnumDescription("USBCAN_4E_U (0x1F)")] USBCAN_4E_U = 31,
            [EnumDescription("CANDTU_200UR (0x20)")] CANDTU_200UR = 32,
            [EnumDescription("CANDTU_MINI (0x21)")] CANDTU_MINI = 33,
            [EnumDescription("USBCAN_8E_U (0x22)")] USBCAN_8E_U = 34,
            [EnumDescription("CANREPLAY (0x23)")] CANREPLAY = 35,
            [EnumDescription("CANDTU_NET (0x24)")] CANDTU_NET = 36,
            [EnumDescription("CANDTU_100UR (0x25)")] CANDTU_100UR = 37,
        }
        #endregion
        #region form function
        /// <summary>
        /// Runs on the UI thread, either directly or through Invoke from SetCanOpenProgressMax.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressMaxWithThread(XpProgressBar progressBar, int value)
        {
            progressBar.PositionMax = value;
        }

        /// <summary>
        /// Sets a bar's maximum from any thread. Invoke is synchronous, so the caller waits until
        /// the UI thread has applied the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetCanOpenProgressMax(XpProgressBar progressBar, int value)
        {
            // Either bar is checked against the UI thread by looking at prgTotal; both bars live
            // on the same form thread, so the answer is the same for either one.
            if (prgTotal.InvokeRequired)
            {
                ProgressNumberSetter setter = new ProgressNumberSetter(SetProgressMaxWithThread);

                this.Invoke(setter, new object[] { progressBar, value });
            }
            else
            {
                SetProgressMaxWithThread(progressBar, value);
            }
        }

        /// <summary>
        /// Sets the position, then calls Application.DoEvents so pending paint and input messages,
        /// such as a Stop click, are handled between updates. The pumping is thinned out for large
        /// maximums to limit its cost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressValueWithThread(XpProgressBar progressBar, int value)
        {
            progressBar.Position = value;
            // With a maximum below 1000, messages are pumped on every update.
            if (progressBar.PositionMax < 1000)
            {
                Application.DoEvents();
            }
            else if (progressBar.PositionMax < 10000)
            {
                // With a maximum from 1000 to 9999, messages are pumped on every tenth value and
                // on each of the last ten. For example, with a maximum of 5000, value 1230 pumps,
                // 1234 does not, and 4995 pumps because 5000 - 4995 = 5 < 10.
                if ((progressBar.PositionMax - value) < 10 || value % 10 == 0)
                {
                    Application.DoEvents();
                }
            }
            else
            {
                // With a maximum of 10000 or more, messages are pumped on multiples of 100 and on
                // each of the last 100 values. For example, with a maximum of 20000, 19950 pumps
                // because the gap is 50.
                if ((progressBar.PositionMax - value) < 100 || value % 100 == 0)
                {
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Thread-aware wrapper around SetProgressValueWithThread. It checks prgCurrent, while the
        /// max setter checks prgTotal; both bars share the same thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetCanOpenProgressValue(XpProgressBar progressBar, int value)
        {
            if (prgCurrent.InvokeRequired)
            {
                ProgressNumberSetter setter = new ProgressNumberSetter(SetProgressValueWithThread);

                this.Invoke(setter, new object[] { progressBar, value });
            }
            else
            {
                SetProgressValueWithThread(progressBar, value);
            }
        }

        /// <summary>
        /// Pumps messages after every text change so the new text is painted immediately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressTextWithThread(XpProgressBar progressBar, string text)
        {
            progressBar.Text = text;
            Application.DoEvents();
        }

        /// <summary>
        /// Marshals a progress-text update onto the UI thread through Invoke when needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetCanOpenProgressText(XpProgressBar progressBar, string text)
        {
            if (prgCurrent.InvokeRequired)
            {
                ProgressTextSetter setter = new ProgressTextSetter(SetProgressTextWithThread);

                this.Invoke(setter, new object[] { progressBar, text });
            }
            else
            {
                SetProgressTextWithThread(progressBar, text);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetStatus(string statusText)
        {
            txtStatus.Text = statusText;
            // Refresh repaints the box at once, so the text shows even while the UI thread is busy
            // and the message loop is not running.
            txtStatus.Refresh();
        }

        /// <summary>
        /// Recomputes every button and checkbox state from three inputs: whether the downloader is
        /// open, m_IsDownloading, and the current check state of lvwDevice. It then keeps
        /// chkSelectAll in step with the rows. It is called after opening, closing, scanning,
        /// loading, programming and every row check change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActionEnable()
        {
            // While the adapter is open, the adapter and bit-rate choices are frozen.
            cmbDeviceList.Enabled = !m_FirmwareDownloader.IsOpen;
            cmbBitRate.Enabled = cmbDeviceList.Enabled;
            // The channel list needs an adapter selection and a closed adapter. This also
            // re-enables it for the first adapter entry, which cmbDeviceList_SelectedIndexChanged
            // had disabled.
            cmbChannelList.Enabled = cmbDeviceList.SelectedIndex >= 0 && cmbDeviceList.Enabled;
            // Open depends on the channel list being enabled, so it is also off while the adapter
            // is open or a download runs.
            btnOpenCan.Enabled = cmbChannelList.Enabled && !m_FirmwareDownloader.IsOpen && !m_IsDownloading;
            btnCloseCan.Enabled = m_FirmwareDownloader.IsOpen && !m_IsDownloading;
            btnScan.Enabled = m_FirmwareDownloader.IsOpen && !m_IsDownloading;

            // Programming requires an open adapter, at least one checked drive, a loaded firmware
            // path and no download in progress.
            btnProgram.Enabled = m_FirmwareDownloader.IsOpen && lvwDevice.CheckedItems.Count > 0 && txtFirmwareFile.Text.Length > 0 && !m_IsDownloading;
            btnStop.Enabled = m_FirmwareDownloader.IsOpen && m_IsDownloading;
            // Program and Stop share one screen position (see InitializeComponent), so only one of
            // them is visible: Stop while downloading, Program otherwise.
            btnProgram.Visible = !m_IsDownloading;
            btnStop.Visible = m_IsDownloading;

            btnLoadFirmware.Enabled = !m_IsDownloading;
            btnClose.Enabled = !m_IsDownloading;
            chkSelectAll.Enabled = !m_IsDownloading;

            // Setting chkSelectAll.Checked raises chkSelectAll_CheckedChanged, which would check or
            // uncheck every row. m_SelectAll makes that handler return early. A partial selection
            // leaves the box as it is.
            if (m_SelectAll)
            {
                return;
            }
            m_SelectAll = true;
            if (lvwDevice.CheckedItems.Count == 0)
            {
                chkSelectAll.Checked = false;
            }
            else if (lvwDevice.CheckedItems.Count == lvwDevice.Items.Count)
            {
                chkSelectAll.Checked = true;
            }
            m_SelectAll = false;
        }
        #endregion

        #region private member
        /// <summary>
        /// One entry per lvwDevice row, in the same order, filled by btnScan_Click. An entry is
        /// true when the drive's revision string compares at or above "091000". lvwDevice_ItemCheck
        /// indexes this list with the row index to decide whether the row may be checked.
        /// </summary>
        private List<bool> m_IsArmApp = new List<bool>();

        //判断用户是否全选
        private bool m_SelectAll = false;

        //界面状态标志变量
        public bool m_IsDownloading = false;

        private string m_Error = string.Empty;

        //CAN通信下载总线速率
        public EnumBaudRate m_DownloadBitRate;

        /// <summary>
        /// A Kvaser-type instance exists from construction, so SetActionEnable can read IsOpen
        /// before any Open click. btnOpenCan_Click replaces it with a new instance for the chosen
        /// adapter.
        /// </summary>
        private FirmwareDownloader m_FirmwareDownloader = new FirmwareDownloader(EnumAdapter.Kvaser);

        //下载数据帧集合
        private List<byte> m_DSPDataFrames = new List<byte>();

        //下载具体的ARM的table
        private Dictionary<uint, List<byte>> m_ARMDataFrames = new Dictionary<uint, List<byte>>();

        #endregion
        #region controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnProgram;
        private System.Windows.Forms.GroupBox grpStatus;
        private System.Windows.Forms.GroupBox grpAdapter;
        private System.Windows.Forms.Button btnOpenCan;
        private System.Windows.Forms.Button btnCloseCan;
        private System.Windows.Forms.ComboBox cmbDeviceList;
        private System.Windows.Forms.Label lblDevice;
        private System.Windows.Forms.Label lblBitRate;
        private System.Windows.Forms.ComboBox cmbBitRate;
        private System.Windows.Forms.Label lblChannel;
        private System.Windows.Forms.ComboBox cmbChannelList;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.GroupBox grpFirmware;
        private System.Windows.Forms.Button btnLoadFirmware;
        private System.Windows.Forms.TextBox txtDSPFirmwareRev;
        private System.Windows.Forms.Label lblDSPFirmwareRev;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.TextBox txtFirmwareFile;
        private System.Windows.Forms.TextBox txtARMFirmwareRev;
        private System.Windows.Forms.Label lblARMFirmwareRev;
        private System.Windows.Forms.Label lblTotalProgress;
        private System.Windows.Forms.GroupBox grpDevice;
        private System.Windows.Forms.Button btnScan;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Panel pnlSelectAll;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.ListView lvwDevice;
        private System.Windows.Forms.ColumnHeader colNo;
        private System.Windows.Forms.ColumnHeader colNodeID;
        private System.Windows.Forms.ColumnHeader colPartNumber;
        private System.Windows.Forms.ColumnHeader colDSPRev;
        private System.Windows.Forms.ColumnHeader colARMRev;
        private XpProgressBar prgCurrent;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.Label lblCurrentProgress;
        private XpProgressBar prgTotal;
        #endregion
        #region constructor
        /// <summary>
        /// Builds the controls; the data and adapter setup happen later, in MainForm_Load and
        /// btnOpenCan_Click.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Standard designer disposal of the component container, then of the base form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated layout and event wiring. btnStop is placed at the same location and
        /// size as btnProgram and starts hidden. KeyPreview lets MainForm_KeyUp see F4 and F5 from
        /// any focused control. lvwDevice wires both ItemCheck, which can veto a change, and
        /// ItemChecked, which reacts after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.btnProgram = new System.Windows.Forms.Button();
            this.grpStatus = new System.Windows.Forms.GroupBox();
            this.lblTotalProgress = new System.Windows.Forms.Label();
            this.lblCurrentProgress = new System.Windows.Forms.Label();
            this.prgTotal = new ELLATRO.WinControl.XpProgressBar();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.prgCurrent = new ELLATRO.WinControl.XpProgressBar();
            this.grpAdapter = new System.Windows.Forms.GroupBox();
            this.cmbChannelList = new System.Windows.Forms.ComboBox();
            this.lblBitRate = new System.Windows.Forms.Label();
            this.cmbBitRate = new System.Windows.Forms.ComboBox();
            this.lblDevice = new System.Windows.Forms.Label();
            this.cmbDeviceList = new System.Windows.Forms.ComboBox();
            this.btnCloseCan = new System.Windows.Forms.Button();
            this.btnOpenCan = new System.Windows.Forms.Button();
            this.lblChannel = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.grpFirmware = new System.Windows.Forms.GroupBox();
            this.txtARMFirmwareRev = new System.Windows.Forms.TextBox();
            this.lblARMFirmwareRev = new System.Windows.Forms.Label();
            this.btnLoadFirmware = new System.Windows.Forms.Button();
            this.txtDSPFirmwareRev = new System.Windows.Forms.TextBox();
            this.lblDSPFirmwareRev = new System.Windows.Forms.Label();
            this.lblFile = new System.Windows.Forms.Label();
            this.txtFirmwareFile = new System.Windows.Forms.TextBox();
            this.grpDevice = new System.Windows.Forms.GroupBox();
            this.lvwDevice = new System.Windows.Forms.ListView();
            this.colNo = new System.Windows.Forms.ColumnHeader();
            this.colNodeID = new System.Windows.Forms.ColumnHeader();
            this.colPartNumber = new System.Windows.Forms.ColumnHeader();
            this.colDSPRev = new System.Windows.Forms.ColumnHeader();
            this.colARMRev = new System.Windows.Forms.ColumnHeader();
            this.pnlSelectAll = new System.Windows.Forms.Panel();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.btnScan = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.grpStatus.SuspendLayout();
            this.grpAdapter.SuspendLayout();
            this.grpFirmware.SuspendLayout();
            this.grpDevice.SuspendLayout();
            this.pnlSelectAll.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnProgram
            // 
            this.btnProgram.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProgram.Enabled = false;
            this.btnProgram.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnProgram.Location = new System.Drawing.Point(569, 30);
            this.btnProgram.Name = "btnProgram";
            this.btnProgram.Size = new System.Drawing.Size(120, 60);
            this.btnProgram.TabIndex = 27;
            this.btnProgram.Text = "Program";
            this.btnProgram.UseVisualStyleBackColor = true;
            this.btnProgram.Click += new System.EventHandler(this.btnProgram_Click);
            // 
            // grpStatus
            // 
            this.grpStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.grpStatus.Controls.Add(this.lblTotalProgress);
            this.grpStatus.Controls.Add(this.lblCurrentProgress);
            this.grpStatus.Controls.Add(this.prgTotal);
            this.grpStatus.Controls.Add(this.txtStatus);
            this.grpStatus.Controls.Add(this.prgCurrent);
            this.grpStatus.Location = new System.Drawing.Point(12, 397);
            this.grpStatus.Name = "grpStatus";
            this.grpStatus.Size = new System.Drawing.Size(783, 152);
            this.grpStatus.TabIndex = 28;
            this.grpStatus.TabStop = false;
            this.grpStatus.Text = "Status";
            // 
            // lblTotalProgress
            // 
            this.lblTotalProgress.AutoSize = true;
            this.lblTotalProgress.Location = new System.Drawing.Point(6, 99);
            this.lblTotalProgress.Name = "lblTotalProgress";
            this.lblTotalProgress.Size = new System.Drawing.Size(85, 14);
            this.lblTotalProgress.TabIndex = 32;
            this.lblTotalProgress.Text = "Total Progress:";
            // 
            // lblCurrentProgress
            // 
            this.lblCurrentProgress.AutoSize = true;
            this.lblCurrentProgress.Location = new System.Drawing.Point(6, 127);
            this.lblCurrentProgress.Name = "lblCurrentProgress";
            this.lblCurrentProgress.Size = new System.Drawing.Size(98, 14);
            this.lblCurrentProgress.TabIndex = 33;
            this.lblCurrentProgress.Text = "Current Progress:";
            // 
            // prgTotal
            // 
            this.prgTotal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.prgTotal.ColorBackGround = System.Drawing.Color.White;
            this.prgTotal.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(240)))), ((int)(((byte)(170)))));
            this.prgTotal.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(150)))), ((int)(((byte)(10)))));
            this.prgTotal.ColorText = System.Drawing.Color.Black;
            this.prgTotal.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.prgTotal.Location = new System.Drawing.Point(113, 90);
            this.prgTotal.Name = "prgTotal";
            this.prgTotal.Position = 0;
            this.prgTotal.PositionMax = 100;
            this.prgTotal.PositionMin = 0;
            this.prgTotal.Size = new System.Drawing.Size(662, 25);
            this.prgTotal.TabIndex = 32;
            this.prgTotal.Text = "Total";
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatus.Location = new System.Drawing.Point(6, 21);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtStatus.Size = new System.Drawing.Size(771, 63);
            this.txtStatus.TabIndex = 31;
            this.txtStatus.Text = "Ready";
            // 
            // prgCurrent
            // 
            this.prgCurrent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.prgCurrent.ColorBackGround = System.Drawing.Color.White;
            this.prgCurrent.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(240)))), ((int)(((byte)(170)))));
            this.prgCurrent.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(150)))), ((int)(((byte)(10)))));
            this.prgCurrent.ColorText = System.Drawing.Color.Black;
            this.prgCurrent.Location = new System.Drawing.Point(113, 121);
            this.prgCurrent.Name = "prgCurrent";
            this.prgCurrent.Position = 0;
            this.prgCurrent.PositionMax = 100;
            this.prgCurrent.PositionMin = 0;
            this.prgCurrent.Size = new System.Drawing.Size(662, 25);
            this.prgCurrent.TabIndex = 0;
            // 
            // grpAdapter
            // 
            this.grpAdapter.Controls.Add(this.cmbChannelList);
            this.grpAdapter.Controls.Add(this.lblBitRate);
            this.grpAdapter.Controls.Add(this.cmbBitRate);
            this.grpAdapter.Controls.Add(this.lblDevice);
            this.grpAdapter.Controls.Add(this.cmbDeviceList);
            this.grpAdapter.Controls.Add(this.btnCloseCan);
            this.grpAdapter.Controls.Add(this.btnOpenCan);
            this.grpAdapter.Controls.Add(this.lblChannel);
            this.grpAdapter.Location = new System.Drawing.Point(12, 12);
            this.grpAdapter.Name = "grpAdapter";
            this.grpAdapter.Size = new System.Drawing.Size(370, 82);
            this.grpAdapter.TabIndex = 29;
            this.grpAdapter.TabStop = false;
            this.grpAdapter.Text = "CAN Adapter";
            // 
            // cmbChannelList
            // 
            this.cmbChannelList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbChannelList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbChannelList.Enabled = false;
            this.cmbChannelList.FormattingEnabled = true;
            this.cmbChannelList.Location = new System.Drawing.Point(72, 51);
            this.cmbChannelList.Name = "cmbChannelList";
            this.cmbChannelList.Size = new System.Drawing.Size(227, 22);
            this.cmbChannelList.TabIndex = 36;
            // 
            // lblBitRate
            // 
            this.lblBitRate.AutoSize = true;
            this.lblBitRate.Location = new System.Drawing.Point(158, 25);
            this.lblBitRate.Name = "lblBitRate";
            this.lblBitRate.Size = new System.Drawing.Size(50, 14);
            this.lblBitRate.TabIndex = 35;
            this.lblBitRate.Text = "Bit Rate:";
            // 
            // cmbBitRate
            // 
            this.cmbBitRate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbBitRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBitRate.FormattingEnabled = true;
            this.cmbBitRate.Items.AddRange(new object[] {
            "1000K",
            "800K",
            "500K",
            "250K",
            "125K",
            "50K",
            "20K",
            "10K"});
            this.cmbBitRate.Location = new System.Drawing.Point(214, 21);
            this.cmbBitRate.Name = "cmbBitRate";
            this.cmbBitRate.Size = new System.Drawing.Size(85, 22);
            this.cmbBitRate.TabIndex = 3;
            // 
            // lblDevice
            // 
            this.lblDevice.AutoSize = true;
            this.lblDevice.Location = new System.Drawing.Point(7, 25);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(51, 14);
            this.lblDevice.TabIndex = 33;
            this.lblDevice.Text = "Adapter:";
            // 
            // cmbDeviceList
            // 
            this.cmbDeviceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDeviceList.FormattingEnabled = true;
            this.cmbDeviceList.Items.AddRange(new object[] {
            "Kvaser",
            "PEAK",
            "ZLG"});
            this.cmbDeviceList.Location = new System.Drawing.Point(72, 22);
            this.cmbDeviceList.Name = "cmbDeviceList";
            this.cmbDeviceList.Size = new System.Drawing.Size(80, 22);
            this.cmbDeviceList.TabIndex = 31;
            this.cmbDeviceList.SelectedIndexChanged += new System.EventHandler(this.cmbDeviceList_SelectedIndexChanged);
            // 
            // btnCloseCan
            // 
            this.btnCloseCan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCloseCan.Enabled = false;
            this.btnCloseCan.Location = new System.Drawing.Point(305, 50);
            this.btnCloseCan.Name = "btnCloseCan";
            this.btnCloseCan.Size = new System.Drawing.Size(59, 26);
            this.btnCloseCan.TabIndex = 29;
            this.btnCloseCan.Text = "Close";
            this.btnCloseCan.UseVisualStyleBackColor = true;
            this.btnCloseCan.Click += new System.EventHandler(this.btnCloseCan_Click);
            // 
            // btnOpenCan
            // 
            this.btnOpenCan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenCan.Enabled = false;
            this.btnOpenCan.Location = new System.Drawing.Point(305, 18);
            this.btnOpenCan.Name = "btnOpenCan";
            this.btnOpenCan.Size = new System.Drawing.Size(59, 26);
            this.btnOpenCan.TabIndex = 28;
            this.btnOpenCan.Text = "Open";
            this.btnOpenCan.UseVisualStyleBackColor = true;
            this.btnOpenCan.Click += new System.EventHandler(this.btnOpenCan_Click);
            // 
            // lblChannel
            // 
            this.lblChannel.AutoSize = true;
            this.lblChannel.Location = new System.Drawing.Point(7, 54);
            this.lblChannel.Name = "lblChannel";
            this.lblChannel.Size = new System.Drawing.Size(59, 14);
            this.lblChannel.TabIndex = 37;
            this.lblChannel.Text = "Channel:";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(695, 30);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 60);
            this.btnClose.TabIndex = 30;
            this.btnClose.Text = "Exit";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // grpFirmware
            // 
            this.grpFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.grpFirmware.Controls.Add(this.txtARMFirmwareRev);
            this.grpFirmware.Controls.Add(this.lblARMFirmwareRev);
            this.grpFirmware.Controls.Add(this.btnLoadFirmware);
            this.grpFirmware.Controls.Add(this.txtDSPFirmwareRev);
            this.grpFirmware.Controls.Add(this.lblDSPFirmwareRev);
            this.grpFirmware.Controls.Add(this.lblFile);
            this.grpFirmware.Controls.Add(this.txtFirmwareFile);
            this.grpFirmware.Location = new System.Drawing.Point(12, 100);
            this.grpFirmware.Name = "grpFirmware";
            this.grpFirmware.Size = new System.Drawing.Size(783, 80);
            this.grpFirmware.TabIndex = 33;
            this.grpFirmware.TabStop = false;
            this.grpFirmware.Text = "Firmware";
            // 
            // txtARMFirmwareRev
            // 
            this.txtARMFirmwareRev.Location = new System.Drawing.Point(191, 48);
            this.txtARMFirmwareRev.Name = "txtARMFirmwareRev";
            this.txtARMFirmwareRev.ReadOnly = true;
            this.txtARMFirmwareRev.Size = new System.Drawing.Size(53, 22);
            this.txtARMFirmwareRev.TabIndex = 31;
            this.txtARMFirmwareRev.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblARMFirmwareRev
            // 
            this.lblARMFirmwareRev.AutoSize = true;
            this.lblARMFirmwareRev.Location = new System.Drawing.Point(128, 51);
            this.lblARMFirmwareRev.Name = "lblARMFirmwareRev";
            this.lblARMFirmwareRev.Size = new System.Drawing.Size(59, 14);
            this.lblARMFirmwareRev.TabIndex = 30;
            this.lblARMFirmwareRev.Text = "ARM Rev";
            // 
            // btnLoadFirmware
            // 
            this.btnLoadFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadFirmware.Location = new System.Drawing.Point(702, 19);
            this.btnLoadFirmware.Name = "btnLoadFirmware";
            this.btnLoadFirmware.Size = new System.Drawing.Size(75, 26);
            this.btnLoadFirmware.TabIndex = 27;
            this.btnLoadFirmware.Text = "Browse...";
            this.btnLoadFirmware.UseVisualStyleBackColor = true;
            this.btnLoadFirmware.Click += new System.EventHandler(this.btnLoadFirmware_Click);
            // 
            // txtDSPFirmwareRev
            // 
            this.txtDSPFirmwareRev.Location = new System.Drawing.Point(69, 48);
            this.txtDSPFirmwareRev.Name = "txtDSPFirmwareRev";
            this.txtDSPFirmwareRev.ReadOnly = true;
            this.txtDSPFirmwareRev.Size = new System.Drawing.Size(53, 22);
            this.txtDSPFirmwareRev.TabIndex = 29;
            this.txtDSPFirmwareRev.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblDSPFirmwareRev
            // 
            this.lblDSPFirmwareRev.AutoSize = true;
            this.lblDSPFirmwareRev.Location = new System.Drawing.Point(6, 52);
            this.lblDSPFirmwareRev.Name = "lblDSPFirmwareRev";
            this.lblDSPFirmwareRev.Size = new System.Drawing.Size(57, 14);
            this.lblDSPFirmwareRev.TabIndex = 27;
            this.lblDSPFirmwareRev.Text = "DSP Rev";
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(6, 23);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(24, 14);
            this.lblFile.TabIndex = 27;
            this.lblFile.Text = "File";
            // 
            // txtFirmwareFile
            // 
            this.txtFirmwareFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFirmwareFile.Location = new System.Drawing.Point(59, 20);
            this.txtFirmwareFile.Name = "txtFirmwareFile";
            this.txtFirmwareFile.ReadOnly = true;
            this.txtFirmwareFile.Size = new System.Drawing.Size(637, 22);
            this.txtFirmwareFile.TabIndex = 0;
            // 
            // grpDevice
            // 
            this.grpDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.grpDevice.Controls.Add(this.lvwDevice);
            this.grpDevice.Controls.Add(this.pnlSelectAll);
            this.grpDevice.Location = new System.Drawing.Point(12, 186);
            this.grpDevice.Name = "grpDevice";
            this.grpDevice.Padding = new System.Windows.Forms.Padding(6);
            this.grpDevice.Size = new System.Drawing.Size(783, 205);
            this.grpDevice.TabIndex = 34;
            this.grpDevice.TabStop = false;
            this.grpDevice.Text = "Drives";
            // 
            // lvwDevice
            // 
            this.lvwDevice.CheckBoxes = true;
            this.lvwDevice.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colNo,
            this.colNodeID,
            this.colPartNumber,
            this.colDSPRev,
            this.colARMRev});
            this.lvwDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwDevice.FullRowSelect = true;
            this.lvwDevice.GridLines = true;
            this.lvwDevice.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvwDevice.Location = new System.Drawing.Point(6, 21);
            this.lvwDevice.Name = "lvwDevice";
            this.lvwDevice.Size = new System.Drawing.Size(771, 153);
            this.lvwDevice.TabIndex = 37;
            this.lvwDevice.UseCompatibleStateImageBehavior = false;
            this.lvwDevice.View = System.Windows.Forms.View.Details;
            this.lvwDevice.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvwDevice_ItemCheck);
            this.lvwDevice.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvwDevice_ItemChecked);
            // 
            // colNo
            // 
            this.colNo.Text = "No.";
            // 
            // colNodeID
            // 
            this.colNodeID.Text = "Node ID";
            this.colNodeID.Width = 80;
            // 
            // colPartNumber
            // 
            this.colPartNumber.Text = "Part Number";
            this.colPartNumber.Width = 160;
            // 
            // colDSPRev
            // 
            this.colDSPRev.Text = "DSP Rev";
            this.colDSPRev.Width = 100;
            // 
            // colARMRev
            // 
            this.colARMRev.Text = "ARM Rev";
            this.colARMRev.Width = 100;
            // 
            // pnlSelectAll
            // 
            this.pnlSelectAll.Controls.Add(this.chkSelectAll);
            this.pnlSelectAll.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSelectAll.Location = new System.Drawing.Point(6, 174);
            this.pnlSelectAll.Name = "pnlSelectAll";
            this.pnlSelectAll.Size = new System.Drawing.Size(771, 25);
            this.pnlSelectAll.TabIndex = 36;
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.Location = new System.Drawing.Point(4, 3);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(76, 18);
            this.chkSelectAll.TabIndex = 0;
            this.chkSelectAll.Text = "Select All";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // btnScan
            // 
            this.btnScan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnScan.Enabled = false;
            this.btnScan.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnScan.Location = new System.Drawing.Point(463, 30);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(100, 60);
            this.btnScan.TabIndex = 35;
            this.btnScan.Text = "Scan";
            this.btnScan.UseVisualStyleBackColor = true;
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // btnStop
            // 
            this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStop.Enabled = false;
            this.btnStop.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStop.Location = new System.Drawing.Point(569, 30);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(120, 60);
            this.btnStop.TabIndex = 36;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Visible = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(807, 561);
            this.Controls.Add(this.btnScan);
            this.Controls.Add(this.grpDevice);
            this.Controls.Add(this.grpFirmware);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.grpAdapter);
            this.Controls.Add(this.grpStatus);
            this.Controls.Add(this.btnProgram);
            this.Controls.Add(this.btnStop);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "";
            this.Text = "CANopen Firmware Downloader";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.grpStatus.ResumeLayout(false);
            this.grpStatus.PerformLayout();
            this.grpAdapter.ResumeLayout(false);
            this.grpAdapter.PerformLayout();
            this.grpFirmware.ResumeLayout(false);
            this.grpFirmware.PerformLayout();
            this.grpDevice.ResumeLayout(false);
            this.pnlSelectAll.ResumeLayout(false);
            this.pnlSelectAll.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
        #region event handler
        /// <summary>
        /// Sets the title from the product version, selects the first bit rate, and loads the
        /// drive-model table that each downloader later receives. If no table is returned, or it
        /// has no rows, the application is shut down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            this.Text = "CanOpen Firmware Downloader " + System.Windows.Forms.Application.ProductVersion + " Nano.";

            // Index 0 is the first entry, "1000K". This index is later cast straight to
            // EnumBaudRate in btnOpenCan_Click.
            cmbBitRate.SelectedIndex = 0;

            //DriveModels table
            DriveModels driveTable = new DriveModels();

            DataTable dTable = driveTable.GetDriveModelsList();
            if (dTable == null || dTable.Rows.Count == 0)
            {
                MessageBox.Show("0 Motor Data!", "CAN Open", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // ExitThread ends the message loop; the return skips storing the empty table.
                System.Windows.Forms.Application.ExitThread();
                return;
            }
            AppSettings.DriveModelsTable = dTable;
        }

        /// <summary>
        /// Refuses to close while programming is running. Otherwise it closes the adapter, drops
        /// the downloader and ends the message loop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (m_IsDownloading)
            {
                MessageBox.Show("Do not close this application before the timeout or the process has completed.", "CANopen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel = true;
                return;
            }

            // Setting the field to null after Close means a second pass through this handler does
            // not close the downloader again.
            if(m_FirmwareDownloader != null)
            {
                m_FirmwareDownloader.Close();
                m_FirmwareDownloader = null;
            }

            System.Windows.Forms.Application.ExitThread();
        }

        #region download file path

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog objOpenFileDialog = new OpenFileDialog();
            objOpenFileDialog.Filter = "Talbebex Download Files (*.dl)|*.dl|Talvato and Sellano DriveWare Download Files (*.mex)|*.mex|DriveWare programming files (*.hex)|*.hex";
            if (objOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                #region LoadFirmware
                btnProgram.Enabled = m_FirmwareDownloader != null;
                #endregion
            }
        }

        /// <summary>
        /// Fills the channel list for the chosen adapter. The first entry has no channel choice.
        /// The second and third bind their enum and preselect a default, passed as the byte value
        /// in decimal text: PCAN_USBBUS1 = 0x51 becomes "81", and USBCAN2 = 4 becomes "4".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cmbDeviceList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            btnOpenCan.Enabled = cmbDeviceList.SelectedIndex >= 0;
            // Clearing first stops channels of the previous adapter from staying in the list when
            // the first entry is chosen.
            cmbChannelList.Items.Clear();

            if (cmbDeviceList.SelectedIndex == 0)
            {
                cmbChannelList.Enabled = false;
            }
            else if (cmbDeviceList.SelectedIndex == 1)
            {
                //PEAK
                cmbChannelList.Enabled = true;
                ComboBoxHelper.BindComboBox(cmbChannelList, typeof(PCAN_DeviceType), false, string.Empty);
                ComboBoxHelper.ShowDefaultValue(cmbChannelList, ((byte)PCAN_DeviceType.PCAN_USBBUS1).ToString());
            }
            else
            {
                //ZLG
                cmbChannelList.Enabled = true;
                ComboBoxHelper.BindComboBox(cmbChannelList, typeof(ZLG_DeviceType), false, string.Empty);
                ComboBoxHelper.ShowDefaultValue(cmbChannelList, ((byte)ZLG_DeviceType.USBCAN2).ToString());
            }
        }

        /// <summary>
        /// Builds a new downloader for the selected adapter and channel, passes it the bit rate and
        /// the drive-model table, and subscribes the progress and status handlers. It then opens
        /// the adapter and, on success, runs a scan straight away.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnOpenCan_Click(object sender, System.EventArgs e)
        {
            if (cmbDeviceList.SelectedIndex == 0)
            {
                m_FirmwareDownloader = new FirmwareDownloader(EnumAdapter.Kvaser);
            }
            else if (cmbDeviceList.SelectedIndex == 1)
            {
                // If no channel is selected, the downloader is built without a channel byte.
                ComboBoxItem item = (ComboBoxItem)cmbChannelList.SelectedItem;
                if (item == null)
                {
                    m_FirmwareDownloader = new FirmwareDownloader(EnumAdapter.PEAK);
                }
                else
                {
                    m_FirmwareDownloader = new FirmwareDownloader(EnumAdapter.PEAK, Convert.ToByte(item.Value));
                }
            }
            else
            {
                ComboBoxItem item = (ComboBoxItem)cmbChannelList.SelectedItem;
                if (item == null)
                {
                    m_FirmwareDownloader = new FirmwareDownloader(EnumAdapter.ZLG);
                }
                else
                {
                    m_FirmwareDownloader = new FirmwareDownloader(EnumAdapter.ZLG, Convert.ToByte(item.Value));
                }
            }

            // The combo index is cast directly, so the order of items in cmbBitRate must match
            // EnumBaudRate's numeric values, with index 0 for "1000K".
            m_DownloadBitRate = (EnumBaudRate)cmbBitRate.SelectedIndex;

            //将下载速率传递给MoonsDownloader
            m_FirmwareDownloader.DownloadBitRate = m_DownloadBitRate;

            //传递驱动器列表给下载动态链接库
            m_FirmwareDownloader.DriveModelsTable = AppSettings.DriveModelsTable;

            // Handlers are attached to the new instance on every Open click, because each click
            // replaces m_FirmwareDownloader.
            m_FirmwareDownloader.StatusChanged += new EventHandler<StatusChangedEventArgs>(FirmwareDownloader_StatusChanged);
            m_FirmwareDownloader.ProgressTextChanged += new EventHandler<StatusChangedEventArgs>(FirmwareDownloader_ProgressTextChanged);
            m_FirmwareDownloader.CurrentProgressMaximumChanged += new EventHandler<ProgressChangedEventArgs>(FirmwareDownloader_CurrentProgressMaximumChanged);
            m_FirmwareDownloader.TotalProgressMaximumChanged += new EventHandler<ProgressChangedEventArgs>(FirmwareDownloader_TotalProgressMaximumChanged);
            m_FirmwareDownloader.CurrentProgressChanged += new EventHandler<ProgressChangedEventArgs>(FirmwareDownloader_CurrentProgressChanged);
            m_FirmwareDownloader.TotalProgressChanged += new EventHandler<ProgressChangedEventArgs>(FirmwareDownloader_TotalProgressChanged);

            #region Scan
            lvwDevice.Items.Clear();

            // If Open fails, the method returns before SetActionEnable, so the button states stay
            // as they were before the click.
            if (!m_FirmwareDownloader.Open())
            {
                MessageBox.Show("Open Adapter failed!", "CAN Open", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
            MessageBox.Show("Open Adapter Successfully!", "CAN Open", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Calling the scan handler with null arguments reuses its list-filling logic; the
            // handler does not read its sender or arguments.
            btnScan_Click(null, null);
            SetActionEnable();
            #endregion
        }

        /// <summary>
        /// Closes only an open adapter, then recomputes button states so the adapter choices become
        /// editable again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnCloseCan_Click(object sender, System.EventArgs e)
        {
            if (m_FirmwareDownloader != null && m_FirmwareDownloader.IsOpen)
            {
                m_FirmwareDownloader.Close();
            }

            SetActionEnable();
        }
        #endregion
        #region Motor Control

        /// <summary>
        /// Programs every checked drive, then rescans each one to show its new revisions.
        /// m_IsDownloading is true for the whole run, which freezes row checks and switches Program
        /// to Stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnProgram_Click(object sender, System.EventArgs e)
        {
            m_IsDownloading = true;
            SetActionEnable();
            // The array order follows CheckedItems, and the same order is used to update rows
            // after programming.
            DriveRevisionInfo[] nodeIDArray = new DriveRevisionInfo[lvwDevice.CheckedItems.Count];
            DriveRevisionInfo item = null;
            for (int i = 0; i < lvwDevice.CheckedItems.Count; i++)
            {
                item = (DriveRevisionInfo)(lvwDevice.CheckedItems[i].Tag);
                if (item != null)
                {
                    nodeIDArray[i] = item;
                }
            }
            // The frames and revisions stored by btnLoadFirmware_Click are handed over only here,
            // at the moment of programming.
            m_FirmwareDownloader.NodeIDArray = nodeIDArray;
            m_FirmwareDownloader.DSPDataFrames = m_DSPDataFrames;
            m_FirmwareDownloader.ARMDataFrames = m_ARMDataFrames;
            m_FirmwareDownloader.DSPFirmwareRev = txtDSPFirmwareRev.Text;
            m_FirmwareDownloader.ARMFirmwareRev = txtARMFirmwareRev.Text;

            // The rescan and the reset below run after DownloadFirmware returns on the UI thread.
            // The pumping in the progress setters lets clicks such as Stop be handled meanwhile.
            m_FirmwareDownloader.DownloadFirmware();

            List<DriveRevisionInfo> driveAndLabelList = new List<DriveRevisionInfo>();
            for (int i = 0; i < nodeIDArray.Length; i++)
            {
                // Each programmed node is rescanned on its own, with start and end both set to its
                // NodeID, to read its new revisions. The row is updated only when exactly one
                // drive answers. Index i relies on CheckedItems keeping the order used to build
                // nodeIDArray, which holds because lvwDevice_ItemCheck refuses check changes
                // while m_IsDownloading is true.
                driveAndLabelList = m_FirmwareDownloader.Scan(nodeIDArray[i].NodeID, nodeIDArray[i].NodeID, false);

                if (driveAndLabelList.Count == 1)
                {
                    lvwDevice.CheckedItems[i].SubItems[3].Text = driveAndLabelList[0].DSPAppRev;
                    if (!string.IsNullOrEmpty(driveAndLabelList[0].ARMAppRev))
                    {
                        lvwDevice.CheckedItems[i].SubItems[4].Text = driveAndLabelList[0].ARMAppRev;
                    }
                    else
                    {
                        // A drive with no application revision shows its boot revision followed by
                        // ".x", as in the scan list.
                        lvwDevice.CheckedItems[i].SubItems[4].Text = string.Format("{0:X}.x", driveAndLabelList[0].ARMBootRev);
                    }
                }
            }
            // Both bars and the total text are reset, and the StopDownload request is cleared, so
            // the next run starts clean.
            prgCurrent.Position = 0;
            prgTotal.Position = 0;
            prgTotal.Text = string.Empty;

            m_FirmwareDownloader.StopDownload = false;
            m_IsDownloading = false;

            SetActionEnable();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnPause_Click(object sender, System.EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Goes through Close, so MainForm_FormClosing still blocks exit during a download.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnClear_Click(object sender, System.EventArgs e)
        {
        }
        #endregion
        #region Mex/Hex File
        /// <summary>
        /// Opens a firmware file and loads it by extension into DSP bytes, ARM frames and revision
        /// strings. The result is stored in m_DSPDataFrames and m_ARMDataFrames for
        /// btnProgram_Click. On any load failure, the message returned in device is shown and the
        /// previous path is put back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnLoadFirmware_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog objOpenFileDialog = new OpenFileDialog();
            objOpenFileDialog.Filter = "Ellatro Files (*.dl)|*.dl|Sellano/Talvato Files (*.mex)|*.mex|Hex Files (*.hex)|*.hex";
            if (objOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Kept so that a failed load restores the path box, and Program does not point at
                // a file that did not load.
                string previousFirmwareFile = txtFirmwareFile.Text;
                txtFirmwareFile.Text = objOpenFileDialog.FileName;

                //Device DSP AND ARM data frames
                m_FirmwareDownloader.DSPDataFrames = new List<byte>();
                // The downloader's frames are reset here; new ones are supplied from the fields
                // when Program is clicked.
                m_FirmwareDownloader.ARMDataFrames = new Dictionary<uint, List<byte>>();

                string dspFirmwareRev = string.Empty;
                string armFirmwareRev = string.Empty;
                int dataCount = 0;
                byte fileType = 0;
                string device = string.Empty;
                List<byte> dataFrames = new List<byte>();
                Dictionary<uint, List<byte>> ARMDataFrames = new Dictionary<uint, List<byte>>();

                // A .dl file is decrypted into plain bytes, then encrypted again with EncryptData,
                // and that ciphertext becomes the DSP data. Only the DSP revision is shown.
                if (txtFirmwareFile.Text.EndsWith(".DL", StringComparison.OrdinalIgnoreCase))
                {
                    List<byte> datas = new List<byte>();
                    List<byte> ciphertextDatas = new List<byte>();
                    // The mask is initialized before DecryptFileToData and EncryptData, which run
                    // right after it.
                    EncryptionHelper.InitializeXorMask();
                    bool success = EncryptionHelper.DecryptFileToData(txtFirmwareFile.Text, out dspFirmwareRev, out dataCount, out datas, out device);
                    if (!success)
                    {
                        // On failure, the device out value carries the message text to show.
                        MessageBox.Show(device, "CAN Open", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        txtFirmwareFile.Text = previousFirmwareFile;
                        return;
                    }

                    EncryptionHelper.EncryptData(datas, out ciphertextDatas);

                    dataFrames = ciphertextDatas;

                    lblDSPFirmwareRev.Visible = true;
                    txtDSPFirmwareRev.Visible = true;
                    lblARMFirmwareRev.Visible = false;
                    txtARMFirmwareRev.Visible = false;
                }
                else if (txtFirmwareFile.Text.EndsWith(".MEX", StringComparison.OrdinalIgnoreCase))
                {
                    // A .mex file gives the DSP bytes and the ARM frames, along with both
                    // revisions, so both revision boxes are shown.
                    bool success = m_FirmwareDownloader.LoadMexFile(txtFirmwareFile.Text, out dataCount, out fileType, out dspFirmwareRev, out dataFrames, out armFirmwareRev, out ARMDataFrames, out device);
                    if (!success)
                    {
                        MessageBox.Show(device);
                        txtFirmwareFile.Text = previousFirmwareFile;
                        return;
                    }

                    lblDSPFirmwareRev.Visible = true;
                    txtDSPFirmwareRev.Visible = true;
                    lblARMFirmwareRev.Visible = true;
                    txtARMFirmwareRev.Visible = true;
                }
                else if (txtFirmwareFile.Text.EndsWith(".HEX", StringComparison.OrdinalIgnoreCase))
                {
                    // A .hex file gives only ARM frames and an ARM revision, so both revision
                    // boxes are hidden and the DSP data stays empty.
                    bool success = m_FirmwareDownloader.LoadHexFile(txtFirmwareFile.Text, out armFirmwareRev, out ARMDataFrames, out device);
                    if (!success)
                    {
                        MessageBox.Show(device);
                        txtFirmwareFile.Text = previousFirmwareFile;
                        return;
                    }

                    lblDSPFirmwareRev.Visible = false;
                    txtDSPFirmwareRev.Visible = false;
                    lblARMFirmwareRev.Visible = false;
                    txtARMFirmwareRev.Visible = false;
                }

                // If the extension matches no branch, the empty list and dictionary created above
                // are stored and both revisions become empty strings.
                m_DSPDataFrames = dataFrames;
                m_ARMDataFrames = ARMDataFrames;

                txtDSPFirmwareRev.Text = dspFirmwareRev;
                txtARMFirmwareRev.Text = armFirmwareRev;
                SetActionEnable();
            }
        }
        #endregion
        #region Scan
        /// <summary>
        /// Scans node IDs 0x01 to 0x7F and rebuilds lvwDevice, one row per drive that answers. It
        /// refills m_IsArmApp in the same order so that row indexes line up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnScan_Click(object sender, System.EventArgs e)
        {
            SetStatus("Start Scan");
            lvwDevice.Items.Clear();

            // Cleared together with the rows; otherwise lvwDevice_ItemCheck would read flags left
            // from the previous scan.
            m_IsArmApp.Clear();

            #region Scan
            List<DriveRevisionInfo> driveAndLabelList = m_FirmwareDownloader.Scan(0x01, 0x7F, true);
            if (driveAndLabelList != null)
            {
                for (int j = 0; j < driveAndLabelList.Count; j++)
                {
                    // Columns: running number from 1, node ID in hex, part number, DSP revision,
                    // and ARM revision (or boot revision plus ".x" when no application revision is
                    // reported).
                    ListViewItem item = new ListViewItem((j + 1).ToString());
                    item.SubItems.Add(driveAndLabelList[j].NodeID.ToString("X"));
                    item.SubItems.Add(driveAndLabelList[j].PartNumber.ToString());
                    item.SubItems.Add(driveAndLabelList[j].DSPAppRev.ToString());
                    if (!string.IsNullOrEmpty(driveAndLabelList[j].ARMAppRev))
                    {
                        item.SubItems.Add(driveAndLabelList[j].ARMAppRev.ToString());
                    }
                    else
                    {
                        item.SubItems.Add(string.Format("{0:X}.x", driveAndLabelList[j].ARMBootRev));
                    }
                    // CompareTo is an ordinary string comparison, not a numeric one. Either the
                    // application or the boot revision reaching "091000" marks the row as
                    // checkable.
                    if ((!string.IsNullOrEmpty(driveAndLabelList[j].ARMAppRev) && driveAndLabelList[j].ARMAppRev.ToUpper().CompareTo("091000") >= 0)
                        || (!string.IsNullOrEmpty(driveAndLabelList[j].ARMBootRev) && driveAndLabelList[j].ARMBootRev.ToUpper().CompareTo("091000") >= 0))
                    {
                        m_IsArmApp.Add(true);
                    }
                    else
                    {
                        m_IsArmApp.Add(false);
                    }

                    // The tag holds the scan record; btnProgram_Click reads it back to build the
                    // node list.
                    item.Tag = driveAndLabelList[j];
                    lvwDevice.Items.Add(item);
                }
            }
            #endregion

            SetStatus("Complete Scan");

            SetActionEnable();
        }
        #endregion
        #region drive list, keys and stop
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void lvwDevice_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            SetActionEnable();
        }

        /// <summary>
        /// F5 starts programming when Program is enabled, or asks to stop when Stop is enabled. F4
        /// scans when Scan is enabled. Checking Enabled keeps the keys under the same rules as the
        /// buttons.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MainForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                if (btnProgram.Enabled)
                {
                    btnProgram_Click(sender, e);
                }
                else if (btnStop.Enabled)
                {
                    btnStop_Click(sender, e);
                }
            }
            else if (e.KeyCode == Keys.F4)
            {
                if (btnScan.Enabled)
                {
                    btnScan_Click(sender, e);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void lvwDevice_ItemCheckArmApp(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            if (!this.m_IsArmApp[e.Index])
            {
                e.NewValue = e.CurrentValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cmbChannelList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            SetActionEnable();
        }

        /// <summary>
        /// Asks for confirmation, then sets StopDownload for the downloader to act on, and disables
        /// Stop so it cannot be clicked twice. When the current node is already the last one, a
        /// message is shown and nothing is requested.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnStop_Click(object sender, System.EventArgs e)
        {
            #region
            if (m_FirmwareDownloader.CurrentIDIndex == m_FirmwareDownloader.NodeIDArray.Length - 1)
            {
                MessageBox.Show("default", "CAN Open", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show("Do you want to stop the programming?", "CAN Open", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                m_FirmwareDownloader.StopDownload = true;
                btnStop.Enabled = false;
            }
            #endregion
        }

        /// <summary>
        /// Checks or unchecks every row to match the box. Each row change still passes through
        /// lvwDevice_ItemCheck, so rows flagged false in m_IsArmApp stay unchecked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void chkSelectAll_CheckedChanged(object sender, System.EventArgs e)
        {
            // Returns when SetActionEnable is syncing the box itself, so that sync does not
            // trigger a mass re-check.
            if (m_SelectAll)
            {
                return;
            }
            m_SelectAll = true;
            // While m_SelectAll is true, the ItemChecked calls made here still update the buttons,
            // but SetActionEnable skips re-syncing chkSelectAll.
            for (int i = 0; i < lvwDevice.Items.Count; i++)
            {
                lvwDevice.Items[i].Checked = chkSelectAll.Checked;
            }
            m_SelectAll = false;

            SetActionEnable();
        }

        /// <summary>
        /// Runs after each row's check state has changed, so CheckedItems already includes the
        /// change when the buttons are recomputed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void lvwDevice_ItemChecked(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
        {
            SetActionEnable();
        }

        /// <summary>
        /// Can veto a check change before it happens. A change goes through only when no download
        /// is running and the row's m_IsArmApp entry is true. Otherwise NewValue is reset to
        /// CurrentValue, which keeps the CheckedItems order fixed during programming and keeps rows
        /// below the revision threshold unchecked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void lvwDevice_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            if (!m_IsDownloading && this.m_IsArmApp[e.Index])
            {
                return;
            }

            e.NewValue = e.CurrentValue;
        }
        #endregion
    }
}
