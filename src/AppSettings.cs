using System.Data;

namespace ELLATRO.CANopenFirmwareDownloader.AppMain
{
    /// <summary>
    /// Values the whole program shares: the drive-model table read at start.
    /// </summary>
    public static class AppSettings
    {
        public static DataTable DriveModelsTable;
    }
}
