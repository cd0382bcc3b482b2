using System;
using System.Windows.Forms;

namespace ELLATRO.CANopenFirmwareDownloader.AppMain
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
