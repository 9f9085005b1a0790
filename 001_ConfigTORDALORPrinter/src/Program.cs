/*
 * Runs the configuration form only when this user's named mutex and a locked byte in a per-user
 * temp file can both be taken. LockUser runs only after the mutex is acquired. Its stream stays
 * open in a static field, so the file lock lasts as long as the process. If either check fails,
 * the ini file is read to choose a Hebrew or English warning instead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using Common;

namespace ConfigTORDALORPrinter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string sUserName = Environment.UserName;
            Mutex mutex = new Mutex(false, "TORDALORPrinterConfig_" + sUserName);
            try
            {
                // WaitOne(0) tests the mutex without waiting, and short-circuiting means the lock
                // file is touched only once the mutex is held.
                if (mutex.WaitOne(0, false) && LockUser(sUserName))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new ConfigForm());
                }
                else
                {
                    string sAppName = "ZENVIRENPrinter";
                    // The language setting comes from ZENVIRENPrinter.ini in the running
                    // assembly's folder.
                    string sInifile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + sAppName + ".ini";
                    Configure config = new Configure(sInifile);

                    bool isHebrew = (config._Language == (int)Language.Hebrew);

                    if (isHebrew)
                    {
                        System.Windows.Forms.MessageBox.Show("התוכנה כבר מופעלת במחשב", sAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("An instance of the application is already running.", sAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                }
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.Close();
                    mutex = null;
                }
            }
        }

        /// <summary>
        /// This field is never disposed, so the byte lock stays held until the process ends.
        /// </summary>
        static FileStream userLock;

        /// <summary>
        /// Mono keeps a named mutex inside its own process, so the user's instance also holds a lock on a file of
        /// the user's in the temp folder, which holds across processes and ends with the process.
        /// </summary>
        static bool LockUser(string sUserName)
        {
            // FileShare.ReadWrite lets a second instance open the file, so it fails at Lock rather
            // than at open; OpenOrCreate creates the file on first run.
            userLock = new FileStream(Path.Combine(Path.GetTempPath(), "TORDALORPrinterConfig_" + sUserName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                // Locking byte 0 throws IOException when another process already holds it, and
                // that is reported as false.
                userLock.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
