using System.Windows.Forms;
using Microsoft.Win32;

namespace PrinterPlusPlusSetupCustomAction
{
    /// <summary>
    /// Puts the running program into the user's startup: a value named after the product under the current user's
    /// Run key, holding the program's quoted path (Mono keeps its own registry, under ~/.mono/registry).
    /// </summary>
    public static class AutorunHelper
    {
        public static void AddToStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                key.SetValue(Application.ProductName, "\"" + Application.ExecutablePath + "\"");
            }
        }
    }
}
