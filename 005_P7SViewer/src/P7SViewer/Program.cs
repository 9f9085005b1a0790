/*
 * Starts the Windows Forms viewer either with no file loaded or with a signed file named by the
 * first command-line argument, and shows any exception raised during startup or while the form
 * runs in an error message box.
 */
namespace P7SViewer
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // With no arguments the viewer opens empty; an argument is used only if the
                    // file exists and its uppercased extension is .P7S, .P7M or .CMS, so "doc.p7m"
                    // matches, and any other argument makes Main return without a window.
                    if (args.Length == 0)
                    {
                        Application.Run(new FormP7SViewer());
                    }
                    else if (File.Exists(args[0]) && ((Path.GetExtension(args[0]).ToUpper() == ".P7S") || (Path.GetExtension(args[0]).ToUpper() == ".P7M") || (Path.GetExtension(args[0]).ToUpper() == ".CMS")))
                    {
                        Application.Run(new FormP7SViewer(args[0]));
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
