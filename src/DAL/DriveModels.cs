using System;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;

namespace ELLATRO.CANopenFirmwareDownloader.DAL
{
    /// <summary>
    /// Reads the drive-model table, DriveModels.xml beside the program: one DriveModel row per
    /// model, with its CANopen product code (0x1018:02, hex text) and its part number.
    /// </summary>
    public class DriveModels
    {
        public const string FileName = "DriveModels.xml";

        /// <summary>
        /// Returns the table, or null when the file is missing, empty or holds no rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable GetDriveModelsList()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                return null;
            }
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(path);
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
        }
    }
}
