using System;
using System.Data;

using ELLATRO.ControlHelper;

namespace ELLATRO.CANopenFirmwareDownloader.AppMain
{
    /// <summary>
    /// The company whose name the program carries.
    /// </summary>
    public enum EnumCompanyFlag : int
    {
        [EnumDescription("ELLATRO")] Ellatro = 0,
    }

    /// <summary>
    /// Values the whole program shares: the company and the drive-model table read at start.
    /// </summary>
    public static class AppSettings
    {
        public static EnumCompanyFlag CompanyFlag = EnumCompanyFlag.Ellatro;

        public static DataTable DriveModelsTable;
    }
}
