/*
 * Sets the ini path once per process from the startup folder and sVenName, which is initialized
 * first because it appears earlier.
 */
using System.Windows.Forms;
using Common;

namespace ConfigTORDALORPrinter
{
    public partial class ConfigForm : System.Windows.Forms.Form
    {
        private static string sVenName = "ZENVIREN";
        internal static string sIniPath = Application.StartupPath + "\\" + sVenName + "Printer.ini";
    }
}
