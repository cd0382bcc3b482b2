using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// CANopen (CiA 301) SDO client: requests go to COB-ID 0x600 + node and answers come from
    /// 0x580 + node. Each transfer returns 0 on success, else the SDO abort code: the one the
    /// drive sent, AbortTimeout when it stayed silent, or the one this client sent.
    /// </summary>
    internal class SdoClient
    {
        public const uint AbortTimeout = 0x05040000;
        public const uint AbortCommand = 0x05040001;
        public const uint AbortGeneral = 0x08000000;

        private CanAdapter m_Adapter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SdoClient(CanAdapter adapter)
        {
            m_Adapter = adapter;
        }

        /// <summary>
        /// Expedited upload of an object of up to four bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint Upload(byte node, ushort index, byte subIndex, int timeout, out uint value)
        {
            value = 0;
            byte[] answer;
            uint result = Request(node, Frame(0x40, index, subIndex, 0), 0x43, 0xE3, timeout, out answer);
            if (result == 0)
            {
                int size = 4 - ((answer[0] >> 2) & 0x03);
                for (int i = 0; i < size; i++)
                {
                    value |= (uint)answer[4 + i] << (8 * i);
                }
            }
            return result;
        }

        /// <summary>
        /// Download: expedited for up to four bytes, else segmented, seven bytes a segment.
        /// segmentDone is called after each acknowledged segment; when it returns false before
        /// the last one, the transfer is aborted with AbortGeneral.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint Download(byte node, ushort index, byte subIndex, byte[] data, int timeout, Func<bool> segmentDone)
        {
            byte[] answer;
            if (data.Length <= 4)
            {
                byte[] request = Frame((byte)(0x23 | ((4 - data.Length) << 2)), index, subIndex, 0);
                Array.Copy(data, 0, request, 4, data.Length);
                return Request(node, request, 0x60, 0xFF, timeout, out answer);
            }

            uint result = Request(node, Frame(0x21, index, subIndex, (uint)data.Length), 0x60, 0xFF, timeout, out answer);
            int toggle = 0;
            for (int offset = 0; result == 0 && offset < data.Length; toggle ^= 0x10)
            {
                int count = Math.Min(7, data.Length - offset);
                byte[] segment = new byte[8];
                segment[0] = (byte)(toggle | ((7 - count) << 1) | (offset + count == data.Length ? 1 : 0));
                Array.Copy(data, offset, segment, 1, count);
                result = Request(node, segment, (byte)(0x20 | toggle), 0xFF, timeout, out answer);
                offset += count;
                if (result == 0 && !segmentDone() && offset < data.Length)
                {
                    Abort(node, index, subIndex, AbortGeneral);
                    return AbortGeneral;
                }
            }
            return result;
        }

        /// <summary>
        /// Sends a request and waits for the drive's answer, which must match expected under
        /// mask. A drive's abort returns its code; silence aborts the transfer with AbortTimeout;
        /// any other answer aborts it with AbortCommand.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint Request(byte node, byte[] request, byte expected, byte mask, int timeout, out byte[] answer)
        {
            answer = new byte[8];
            if (!m_Adapter.Send(0x600u + node, request))
            {
                return AbortGeneral;
            }
            Stopwatch watch = Stopwatch.StartNew();
            uint id;
            int left;
            while ((left = timeout - (int)watch.ElapsedMilliseconds) > 0 && m_Adapter.Receive(out id, answer, left))
            {
                if (id != 0x580u + node)
                {
                    continue;
                }
                if (answer[0] == 0x80)
                {
                    return BitConverter.ToUInt32(answer, 4);
                }
                if ((answer[0] & mask) == expected)
                {
                    return 0;
                }
                Abort(node, (ushort)(request[1] | request[2] << 8), request[3], AbortCommand);
                return AbortCommand;
            }
            Abort(node, (ushort)(request[1] | request[2] << 8), request[3], AbortTimeout);
            return AbortTimeout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Abort(byte node, ushort index, byte subIndex, uint code)
        {
            m_Adapter.Send(0x600u + node, Frame(0x80, index, subIndex, code));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] Frame(byte command, ushort index, byte subIndex, uint value)
        {
            byte[] frame = new byte[8];
            frame[0] = command;
            frame[1] = (byte)index;
            frame[2] = (byte)(index >> 8);
            frame[3] = subIndex;
            BitConverter.GetBytes(value).CopyTo(frame, 4);
            return frame;
        }
    }
}
