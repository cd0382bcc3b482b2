using System;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// The USB-CAN adapter family, which picks the vendor library the downloader binds.
    /// </summary>
    public enum EnumAdapter : int
    {
        Kvaser = 0,
        PEAK = 1,
        ZLG = 2,
    }

    /// <summary>
    /// CAN bit rates, numbered in the order of the main window's bit-rate list.
    /// </summary>
    public enum EnumBaudRate : int
    {
        BaudRate1000K = 0,
        BaudRate800K = 1,
        BaudRate500K = 2,
        BaudRate250K = 3,
        BaudRate125K = 4,
        BaudRate50K = 5,
        BaudRate20K = 6,
        BaudRate10K = 7,
    }
}
