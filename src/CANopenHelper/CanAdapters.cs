/*
 * Hides three vendor USB-CAN libraries behind one abstract adapter with Open, Close, Send and
 * Receive. Create picks the subclass from the adapter family. Each subclass uses the EnumBaudRate
 * number as a row index into its own timing table, so table rows must stay in enum order. Each
 * subclass keeps its own open state, a handle of -1 or a flag, so Close can run more than once and
 * can undo a half-finished Open. Frames are sent with a length of eight, and Receive fills a
 * caller-supplied buffer of at least eight bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// One USB-CAN adapter channel: standard 11-bit frames of eight data bytes out and in.
    /// </summary>
    internal abstract class CanAdapter
    {
        public abstract bool Open(EnumBaudRate baudRate);

        public abstract void Close();

        public abstract bool Send(uint id, byte[] data);

        /// <summary>
        /// Waits up to timeout milliseconds for the next frame; false when none came.
        /// </summary>
        public abstract bool Receive(out uint id, byte[] data, int timeout);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CanAdapter Create(EnumAdapter adapter, byte channel)
        {
            // Any value other than PEAK or ZLG, including Kvaser itself and numbers outside the
            // enum, falls through to the Kvaser adapter. The channel byte is passed on unchanged,
            // and each subclass gives it its own meaning.
            if (adapter == EnumAdapter.PEAK)
            {
                return new PeakAdapter(channel);
            }
            if (adapter == EnumAdapter.ZLG)
            {
                return new ZlgAdapter(channel);
            }
            return new KvaserAdapter(channel);
        }
    }

    #region Kvaser
    /// <summary>
    /// Kvaser CANlib (canlib32.dll). The byte is the CANlib channel number.
    /// </summary>
    internal class KvaserAdapter : CanAdapter
    {
        /// <summary>
        /// CANlib calls report success as 0, while canOpenChannel returns a handle that is negative
        /// on failure.
        /// </summary>
        private const int canOK = 0;
        private const uint canMSG_STD = 0x0002;

        // Bit rate in bit/s, time segment 1 and time segment 2 (in time quanta), per EnumBaudRate.
        private static readonly int[,] BusParams = new int[,]
        {
            { 1000000, 5, 2 }, { 800000, 7, 2 }, { 500000, 5, 2 }, { 250000, 5, 2 },
            { 125000, 5, 2 }, { 50000, 5, 2 }, { 20000, 5, 2 }, { 10000, 5, 2 },
        };

        [DllImport("canlib32.dll")]
        private static extern void canInitializeLibrary();
        [DllImport("canlib32.dll")]
        private static extern int canOpenChannel(int channel, int flags);
        [DllImport("canlib32.dll")]
        private static extern int canSetBusParams(int handle, int freq, uint tseg1, uint tseg2, uint sjw, uint noSamp, uint syncmode);
        [DllImport("canlib32.dll")]
        private static extern int canBusOn(int handle);
        [DllImport("canlib32.dll")]
        private static extern int canBusOff(int handle);
        [DllImport("canlib32.dll")]
        private static extern int canClose(int handle);
        [DllImport("canlib32.dll")]
        private static extern int canWrite(int handle, int id, byte[] msg, uint dlc, uint flag);
        [DllImport("canlib32.dll")]
        private static extern int canReadWait(int handle, out int id, byte[] msg, out uint dlc, out uint flag, out uint time, uint timeout);

        private int m_Channel;
        /// <summary>
        /// -1 means no open channel. Open replaces it, and Close puts it back, so Close does
        /// nothing on an adapter that is not open.
        /// </summary>
        private int m_Handle = -1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public KvaserAdapter(byte channel)
        {
            m_Channel = channel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Open(EnumBaudRate baudRate)
        {
            // The enum number selects the BusParams row: BaudRate500K (2) picks the third row, and
            // a number outside 0..7 throws IndexOutOfRangeException.
            int rate = (int)baudRate;
            canInitializeLibrary();
            m_Handle = canOpenChannel(m_Channel, 0);
            if (m_Handle < 0)
            {
                return false;
            }
            // Bus parameters are set before canBusOn. If either call fails, Close releases the
            // handle and resets it to -1, so Open can be tried again.
            if (canSetBusParams(m_Handle, BusParams[rate, 0], (uint)BusParams[rate, 1], (uint)BusParams[rate, 2], 1, 1, 0) != canOK || canBusOn(m_Handle) != canOK)
            {
                Close();
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Close()
        {
            if (m_Handle >= 0)
            {
                canBusOff(m_Handle);
                canClose(m_Handle);
                m_Handle = -1;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Send(uint id, byte[] data)
        {
            // The DLC is fixed at 8, so data must hold at least eight bytes. canMSG_STD marks the
            // ID as a standard 11-bit identifier.
            return canWrite(m_Handle, (int)id, data, 8, canMSG_STD) == canOK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Receive(out uint id, byte[] data, int timeout)
        {
            int frameId;
            uint dlc, flag, time;
            // id is assigned from frameId even when the wait fails, so callers must check the
            // return value before using id or data.
            bool received = canReadWait(m_Handle, out frameId, data, out dlc, out flag, out time, (uint)timeout) == canOK;
            id = (uint)frameId;
            return received;
        }
    }
    #endregion

    #region PEAK
    /// <summary>
    /// PEAK PCAN-Basic (PCANBasic.dll). The byte is the PCAN channel handle, such as
    /// PCAN_USBBUS1 (0x51).
    /// </summary>
    internal class PeakAdapter : CanAdapter
    {
        public const byte PCAN_USBBUS1 = 0x51;
        private const uint PCAN_ERROR_OK = 0x00000;
        /// <summary>
        /// Receive treats only this status as a reason to keep waiting; any other error ends it at
        /// once.
        /// </summary>
        private const uint PCAN_ERROR_QRCVEMPTY = 0x00020;
        private const byte PCAN_MESSAGE_STANDARD = 0x00;

        // BTR0/BTR1 register values per EnumBaudRate.
        private static readonly ushort[] Btr0Btr1 = new ushort[] { 0x0014, 0x0016, 0x001C, 0x011C, 0x031C, 0x472F, 0x532F, 0x672F };

        /// <summary>
        /// Sequential layout keeps the fields in declared order for the native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TPCANMsg
        {
            public uint ID;
            public byte MSGTYPE;
            public byte LEN;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DATA;
        }

        [DllImport("PCANBasic.dll")]
        private static extern uint CAN_Initialize(ushort channel, ushort btr0btr1, byte hwType, uint ioPort, ushort interrupt);
        [DllImport("PCANBasic.dll")]
        private static extern uint CAN_Uninitialize(ushort channel);
        [DllImport("PCANBasic.dll")]
        private static extern uint CAN_Write(ushort channel, ref TPCANMsg message);
        [DllImport("PCANBasic.dll")]
        private static extern uint CAN_Read(ushort channel, out TPCANMsg message, IntPtr timestamp);

        private ushort m_Channel;
        private bool m_IsOpen = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PeakAdapter(byte channel)
        {
            m_Channel = channel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Open(EnumBaudRate baudRate)
        {
            // Only the channel and the BTR0/BTR1 word carry values; hardware type, I/O port and
            // interrupt are passed as 0. m_IsOpen follows the result, so Close only uninitialises
            // a channel that came up.
            m_IsOpen = CAN_Initialize(m_Channel, Btr0Btr1[(int)baudRate], 0, 0, 0) == PCAN_ERROR_OK;
            return m_IsOpen;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Close()
        {
            if (m_IsOpen)
            {
                CAN_Uninitialize(m_Channel);
                m_IsOpen = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Send(uint id, byte[] data)
        {
            TPCANMsg message = new TPCANMsg();
            message.ID = id;
            message.MSGTYPE = PCAN_MESSAGE_STANDARD;
            // LEN is always 8, and DATA is marshalled as an eight-byte by-value array, so data
            // must hold at least eight bytes.
            message.LEN = 8;
            message.DATA = data;
            return CAN_Write(m_Channel, ref message) == PCAN_ERROR_OK;
        }

        /// <summary>
        /// PCAN-Basic has no blocking read, so the receive queue is polled until the time-out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Receive(out uint id, byte[] data, int timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                TPCANMsg message;
                uint status = CAN_Read(m_Channel, out message, IntPtr.Zero);
                if (status == PCAN_ERROR_OK)
                {
                    id = message.ID;
                    Array.Copy(message.DATA, data, 8);
                    return true;
                }
                // The time-out is checked only after a read, so even a time-out of 0 still makes
                // one read. With 25 ms the loop keeps reading, sleeping 1 ms between tries, until
                // 25 ms have passed.
                if (status != PCAN_ERROR_QRCVEMPTY || watch.ElapsedMilliseconds >= timeout)
                {
                    id = 0;
                    return false;
                }
                Thread.Sleep(1);
            }
        }
    }
    #endregion

    #region ZLG
    /// <summary>
    /// ZLG ControlCAN (ControlCAN.dll). The byte is the ZLG device type, such as USBCAN2 (4);
    /// device index 0 and CAN channel 0 are used.
    /// </summary>
    internal class ZlgAdapter : CanAdapter
    {
        public const byte USBCAN2 = 4;
        /// <summary>
        /// Device index and CAN channel are fixed at 0; only the device type given to the
        /// constructor varies.
        /// </summary>
        private const uint DeviceIndex = 0;
        private const uint CanIndex = 0;

        // Timing0/Timing1 (BTR0/BTR1) values per EnumBaudRate.
        private static readonly byte[,] Timing = new byte[,]
        {
            { 0x00, 0x14 }, { 0x00, 0x16 }, { 0x00, 0x1C }, { 0x01, 0x1C },
            { 0x03, 0x1C }, { 0x09, 0x1C }, { 0x18, 0x1C }, { 0x31, 0x1C },
        };

        /// <summary>
        /// Sequential layout keeps the fields in declared order, as the native call expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VCI_INIT_CONFIG
        {
            public uint AccCode;
            public uint AccMask;
            public uint Reserved;
            public byte Filter;
            public byte Timing0;
            public byte Timing1;
            public byte Mode;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct VCI_CAN_OBJ
        {
            public uint ID;
            public uint TimeStamp;
            public byte TimeFlag;
            public byte SendType;
            public byte RemoteFlag;
            public byte ExternFlag;
            public byte DataLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] Reserved;
        }

        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_OpenDevice(uint deviceType, uint deviceIndex, uint reserved);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_CloseDevice(uint deviceType, uint deviceIndex);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_InitCAN(uint deviceType, uint deviceIndex, uint canIndex, ref VCI_INIT_CONFIG config);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_StartCAN(uint deviceType, uint deviceIndex, uint canIndex);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_Transmit(uint deviceType, uint deviceIndex, uint canIndex, ref VCI_CAN_OBJ send, uint length);
        [DllImport("ControlCAN.dll")]
        private static extern uint VCI_Receive(uint deviceType, uint deviceIndex, uint canIndex, ref VCI_CAN_OBJ receive, uint length, int waitTime);

        private uint m_DeviceType;
        private bool m_IsOpen = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZlgAdapter(byte deviceType)
        {
            m_DeviceType = deviceType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Open(EnumBaudRate baudRate)
        {
            // ControlCAN calls here count only a return of 1 as success.
            if (VCI_OpenDevice(m_DeviceType, DeviceIndex, 0) != 1)
            {
                return false;
            }
            VCI_INIT_CONFIG config = new VCI_INIT_CONFIG();
            // The acceptance mask is set to all ones with filter mode 1. Timing0 and Timing1 come
            // from the Timing row chosen by the enum number, so a number outside 0..7 throws
            // IndexOutOfRangeException.
            config.AccMask = 0xFFFFFFFF;
            config.Filter = 1;
            config.Timing0 = Timing[(int)baudRate, 0];
            config.Timing1 = Timing[(int)baudRate, 1];
            // The flag is raised before InitCAN and StartCAN. If either fails, Close then closes
            // the device that VCI_OpenDevice opened and clears the flag, so Open returns false.
            m_IsOpen = true;
            if (VCI_InitCAN(m_DeviceType, DeviceIndex, CanIndex, ref config) != 1 || VCI_StartCAN(m_DeviceType, DeviceIndex, CanIndex) != 1)
            {
                Close();
            }
            return m_IsOpen;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Close()
        {
            if (m_IsOpen)
            {
                VCI_CloseDevice(m_DeviceType, DeviceIndex);
                m_IsOpen = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Send(uint id, byte[] data)
        {
            VCI_CAN_OBJ frame = new VCI_CAN_OBJ();
            frame.ID = id;
            frame.DataLen = 8;
            frame.Data = data;
            // Reserved gets a three-byte array to match its SizeConst. Exactly one frame is
            // passed, so a result of 1 counts as success.
            frame.Reserved = new byte[3];
            return VCI_Transmit(m_DeviceType, DeviceIndex, CanIndex, ref frame, 1) == 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Receive(out uint id, byte[] data, int timeout)
        {
            VCI_CAN_OBJ frame = new VCI_CAN_OBJ();
            // Both arrays are allocated to their marshalled sizes before the call, so the library
            // has a full frame to fill.
            frame.Data = new byte[8];
            frame.Reserved = new byte[3];
            bool received = VCI_Receive(m_DeviceType, DeviceIndex, CanIndex, ref frame, 1, timeout) == 1;
            id = frame.ID;
            // The copy happens whether or not a frame arrived, so data holds a received frame only
            // when the method returns true.
            Array.Copy(frame.Data, data, 8);
            return received;
        }
    }
    #endregion
}
