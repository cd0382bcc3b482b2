using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// Finds drives on a CANopen bus and programs DSP and ARM firmware into them through a
    /// Kvaser, PEAK or ZLG adapter. Scan and DownloadFirmware run on the caller's thread and
    /// raise their events there.
    /// </summary>
    public partial class FirmwareDownloader
    {
        #region const
        // Absent nodes cost one time-out each in a scan, so it is kept short.
        private const int ScanTimeout = 25;
        private const int TransferTimeout = 1000;
        private const ushort ProductCodeIndex = 0x1018;
        private const ushort ProgramDataIndex = 0x1F50;
        private const ushort RevisionIndex = 0x1F56;
        #endregion

        #region private member
        private EnumAdapter m_AdapterType;
        private byte m_Channel;
        private CanAdapter m_Adapter = null;
        private SdoClient m_Sdo = null;
        private int m_SegmentsDone = 0;
        #endregion

        #region event
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<StatusChangedEventArgs> ProgressTextChanged;
        public event EventHandler<ProgressChangedEventArgs> CurrentProgressMaximumChanged;
        public event EventHandler<ProgressChangedEventArgs> TotalProgressMaximumChanged;
        public event EventHandler<ProgressChangedEventArgs> CurrentProgressChanged;
        public event EventHandler<ProgressChangedEventArgs> TotalProgressChanged;
        #endregion

        #region constructor
        /// <summary>
        /// Uses the adapter's first channel (Kvaser), PCAN_USBBUS1 (PEAK) or USBCAN2 (ZLG).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FirmwareDownloader(EnumAdapter adapter)
            : this(adapter, adapter == EnumAdapter.PEAK ? PeakAdapter.PCAN_USBBUS1 : adapter == EnumAdapter.ZLG ? ZlgAdapter.USBCAN2 : (byte)0)
        {
        }

        /// <summary>
        /// channel is the PCAN channel handle for PEAK, the device type for ZLG and the channel
        /// number for Kvaser. No hardware is touched before Open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FirmwareDownloader(EnumAdapter adapter, byte channel)
        {
            m_AdapterType = adapter;
            m_Channel = channel;
            DSPDataFrames = new List<byte>();
            ARMDataFrames = new Dictionary<uint, List<byte>>();
            DSPFirmwareRev = string.Empty;
            ARMFirmwareRev = string.Empty;
        }
        #endregion

        #region property
        public EnumBaudRate DownloadBitRate { get; set; }

        /// <summary>
        /// Drive models with ProductCode (hex text) and PartNumber columns.
        /// </summary>
        public DataTable DriveModelsTable { get; set; }

        public bool IsOpen
        {
            get { return m_Adapter != null; }
        }

        public DriveRevisionInfo[] NodeIDArray { get; set; }

        public List<byte> DSPDataFrames { get; set; }

        /// <summary>
        /// ARM blocks keyed by their start address.
        /// </summary>
        public Dictionary<uint, List<byte>> ARMDataFrames { get; set; }

        public string DSPFirmwareRev { get; set; }

        public string ARMFirmwareRev { get; set; }

        /// <summary>
        /// The index in NodeIDArray of the drive being programmed.
        /// </summary>
        public int CurrentIDIndex { get; private set; }

        /// <summary>
        /// Read between segments: the transfer is aborted and no further drive is programmed.
        /// </summary>
        public bool StopDownload { get; set; }
        #endregion

        #region open and close
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Open()
        {
            if (IsOpen)
            {
                return true;
            }
            CanAdapter adapter = CanAdapter.Create(m_AdapterType, m_Channel);
            try
            {
                if (!adapter.Open(DownloadBitRate))
                {
                    Raise(StatusChanged, string.Format("The {0} adapter (0x{1:X2}) could not be opened.", m_AdapterType, m_Channel));
                    return false;
                }
            }
            catch (DllNotFoundException ex)
            {
                Raise(StatusChanged, string.Format("The {0} adapter library is missing: {1}", m_AdapterType, ex.Message));
                return false;
            }
            m_Adapter = adapter;
            m_Sdo = new SdoClient(adapter);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            if (m_Adapter != null)
            {
                m_Adapter.Close();
                m_Adapter = null;
                m_Sdo = null;
            }
        }
        #endregion

        #region scan
        /// <summary>
        /// Lists the drives from node first to node last whose product code (0x1018:02) has a
        /// row in DriveModelsTable, with their revisions (0x1F56:01..03) as six hex digits.
        /// With report, status and progress events are raised as it goes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DriveRevisionInfo> Scan(byte first, byte last, bool report)
        {
            List<DriveRevisionInfo> drives = new List<DriveRevisionInfo>();
            if (report)
            {
                Raise(TotalProgressMaximumChanged, last - first + 1);
                Raise(TotalProgressChanged, 0);
            }
            for (int node = first; node <= last && IsOpen; node++)
            {
                uint productCode, dspRev, armRev, bootRev;
                string partNumber;
                if (m_Sdo.Upload((byte)node, ProductCodeIndex, 0x02, ScanTimeout, out productCode) == 0
                    && (partNumber = FindPartNumber(productCode)) != null
                    && m_Sdo.Upload((byte)node, RevisionIndex, 0x01, TransferTimeout, out dspRev) == 0
                    && m_Sdo.Upload((byte)node, RevisionIndex, 0x02, TransferTimeout, out armRev) == 0
                    && m_Sdo.Upload((byte)node, RevisionIndex, 0x03, TransferTimeout, out bootRev) == 0)
                {
                    DriveRevisionInfo drive = new DriveRevisionInfo();
                    drive.NodeID = (byte)node;
                    drive.PartNumber = partNumber;
                    drive.DSPAppRev = dspRev.ToString("X6");
                    drive.ARMAppRev = armRev == 0 ? string.Empty : armRev.ToString("X6");
                    drive.ARMBootRev = bootRev.ToString("X6");
                    drives.Add(drive);
                    if (report)
                    {
                        Raise(StatusChanged, string.Format("Found node 0x{0:X2}: {1}", node, partNumber));
                    }
                }
                // Events come last, so a Close that their handlers let through ends the loop.
                if (report)
                {
                    Raise(ProgressTextChanged, string.Format("Scan node 0x{0:X2}", node));
                    Raise(TotalProgressChanged, node - first + 1);
                }
            }
            return drives;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FindPartNumber(uint productCode)
        {
            if (DriveModelsTable != null)
            {
                foreach (DataRow row in DriveModelsTable.Rows)
                {
                    if (Convert.ToUInt32(row["ProductCode"].ToString(), 16) == productCode)
                    {
                        return row["PartNumber"].ToString();
                    }
                }
            }
            return null;
        }
        #endregion

        #region download
        /// <summary>
        /// Programs each drive of NodeIDArray in turn: the DSP image to 0x1F50:01 and its
        /// revision to 0x1F56:01, then each ARM block (start address and bytes) to 0x1F50:02 and
        /// the ARM revision to 0x1F56:02. A failed drive is reported and the next one follows;
        /// StopDownload ends the run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DownloadFirmware()
        {
            int total = NodeIDArray.Length;
            Raise(TotalProgressMaximumChanged, total);
            Raise(TotalProgressChanged, 0);
            for (int i = 0; i < total; i++)
            {
                CurrentIDIndex = i;
                byte node = NodeIDArray[i].NodeID;
                Raise(ProgressTextChanged, string.Format("Node 0x{0:X2}  {1}/{2}", node, i + 1, total));
                Raise(StatusChanged, string.Format("Start programming node 0x{0:X2}", node));

                uint result = ProgramNode(node);
                if (StopDownload)
                {
                    Raise(StatusChanged, string.Format("Programming stopped at node 0x{0:X2}", node));
                    return;
                }
                if (result == 0)
                {
                    Raise(StatusChanged, string.Format("Node 0x{0:X2} programmed successfully", node));
                }
                else if (result == SdoClient.AbortTimeout)
                {
                    Raise(StatusChanged, string.Format("Node 0x{0:X2} failed: time-out, the drive did not answer", node));
                }
                else
                {
                    Raise(StatusChanged, string.Format("Node 0x{0:X2} failed: SDO abort code 0x{1:X8}", node, result));
                }
                Raise(TotalProgressChanged, i + 1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint ProgramNode(byte node)
        {
            List<byte[]> armBlocks = new List<byte[]>();
            int segments = (DSPDataFrames.Count + 6) / 7;
            foreach (KeyValuePair<uint, List<byte>> block in ARMDataFrames)
            {
                List<byte> payload = new List<byte>(BitConverter.GetBytes(block.Key));
                payload.AddRange(block.Value);
                armBlocks.Add(payload.ToArray());
                segments += (payload.Count + 6) / 7;
            }
            m_SegmentsDone = 0;
            Raise(CurrentProgressMaximumChanged, segments);
            Raise(CurrentProgressChanged, 0);

            uint result = 0;
            if (DSPDataFrames.Count > 0)
            {
                result = DownloadImage(node, 0x01, DSPDataFrames.ToArray());
                if (result == 0)
                {
                    result = DownloadRevision(node, 0x01, DSPFirmwareRev);
                }
            }
            for (int i = 0; i < armBlocks.Count && result == 0; i++)
            {
                result = DownloadImage(node, 0x02, armBlocks[i]);
            }
            if (result == 0 && armBlocks.Count > 0)
            {
                result = DownloadRevision(node, 0x02, ARMFirmwareRev);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint DownloadImage(byte node, byte subIndex, byte[] image)
        {
            if (StopDownload)
            {
                return SdoClient.AbortGeneral;
            }
            return m_Sdo.Download(node, ProgramDataIndex, subIndex, image, TransferTimeout, SegmentDone);
        }

        /// <summary>
        /// Writes a six-hex-digit revision as UNSIGNED32; an empty revision is not written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint DownloadRevision(byte node, byte subIndex, string revision)
        {
            if (string.IsNullOrEmpty(revision))
            {
                return 0;
            }
            return m_Sdo.Download(node, RevisionIndex, subIndex, BitConverter.GetBytes(Convert.ToUInt32(revision, 16)), TransferTimeout, SegmentDone);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SegmentDone()
        {
            Raise(CurrentProgressChanged, ++m_SegmentsDone);
            return !StopDownload;
        }
        #endregion

        #region raise event
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Raise(EventHandler<StatusChangedEventArgs> handler, string text)
        {
            if (handler != null)
            {
                handler(this, new StatusChangedEventArgs(text));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Raise(EventHandler<ProgressChangedEventArgs> handler, int progress)
        {
            if (handler != null)
            {
                handler(this, new ProgressChangedEventArgs(progress));
            }
        }
        #endregion
    }
}
