/*
 * Hands outgoing email jobs to a separate SendEmail.exe beside this assembly instead of sending
 * mail itself. Each send first reloads settings from ZENVIRENPrinter.ini into static fields, then
 * copies them with the call's arguments into an EmailMsg. That message is serialized to
 * newemail.xml in the same folder, and the helper is started hidden while the caller waits for it
 * to exit. SendLicense passes the XML path to the helper and turns a negative exit code into a
 * message box and false. ReadSignature separately loads the first HTML signature file from the
 * user's roaming signature folder.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Reflection;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Common
{
    public class EmailUtility
    {
        /// <summary>
        /// Written into the ProdName field of every message.
        /// </summary>
        static string prodName = "PIDPrinter";

        /// <summary>
        /// These statics hold the last values read by LoadSettings and are shared by both send
        /// methods, which reload them before each use.
        /// </summary>
        static string sSubject;
        static bool bBodyText;
        static string sBody;
        static string sHTML;
        static string sAttach;
        static string sLicenseEmail;

        static bool bSignature;
        static bool bModal;

        /// <summary>
        /// Runs at the start of each send, so changes to ZENVIRENPrinter.ini apply without a restart.
        /// Every static below is overwritten on each call.
        /// </summary>
        static void LoadSettings()
        {
            string sIniPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ZENVIRENPrinter.ini";
            Configure config = new Configure(sIniPath);

            // Only a stored value of exactly 1 turns the signature or modal flag on; any other
            // number leaves it off.
            bSignature = (config._Signature == 1);
            bModal = (config._IsModal == 1);

            sSubject = config._Subject;
            // Body type 0 selects plain text; every other value means HTML.
            bBodyText = (config._BodyType == 0);
            // The ini stores line breaks as the four literal characters backslash, r, backslash,
            // n, and they become a real CRLF here, so the stored text Hi\r\nBye turns into two
            // lines.
            sBody = config._Body.Replace("\\r\\n", "\r\n");
            sHTML = config._HtmlPath;
            sAttach = config._Attachment;
            sLicenseEmail = config._LicenseEmail;
        }

        public static bool SendLicense(string sKey, string sName, string sCompany, bool bSMTP)
        {
            try
            {
                // Inside the try, so any exception from reading settings, writing the XML or
                // starting the helper shows the license error box and returns false.
                LoadSettings();

                // write settings to xml
                string sXmlPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\newemail.xml";
                // Both send methods overwrite the same newemail.xml, so each call replaces the
                // previous job file.
                XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(EmailMsg));
                using System.IO.TextWriter textWriter = new System.IO.StreamWriter(sXmlPath);
                EmailMsg msg = new EmailMsg();
                msg.EmailType = "0";    // Send License
                msg.LicenseEmail = sLicenseEmail;
                msg.Name = sName;
                msg.Company = sCompany;
                msg.IsSMTP = bSMTP;
                // The license key travels in the Body field, while the license address comes from
                // the ini.
                msg.Body = sKey;
                msg.IsSignature = bSignature;
                msg.ProdName = prodName;
                writer.Serialize(textWriter, msg);
                // Closing here flushes the XML before the helper starts; the using declaration
                // alone would close it only when the method returns, after the helper has already
                // read the file.
                textWriter.Close();

                Process p = new Process();
                // Shell execute must be off for the standard streams to be redirected.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SendEmail.exe");
                p.StartInfo.Arguments = sXmlPath;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // Both outputs are captured so they can be shown if the helper fails; the error
                // output is read alongside, so that neither pipe fills while the other is read.
                Task<string> errRead = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // Blocks until the helper has closed its error output.
                string err = errRead.Result;
                p.WaitForExit();

                int iRet = p.ExitCode;
                // Only a negative exit code counts as failure; zero or any positive code returns
                // true.
                if (iRet < 0)
                {
                    // Error output takes priority over standard output; if both are empty, no box
                    // appears but false is still returned.
                    if (err.Length > 0)	// Message from error output
                    {
                        MessageBox.Show(err);
                    }
                    else if (output.Length > 0)
                    {
                        MessageBox.Show(output);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to send license code with error : " + ex.Message);
                return false;
            }
        }

        public static string ReadSignature()
        {
            string sSignFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            sSignFolder += "\\Microsoft\\Signatures";
            string sSign = string.Empty;
            DirectoryInfo di = new DirectoryInfo(sSignFolder);
            if (di.Exists)
            {
                // Only the first match is used, in whatever order GetFiles returns the files; with
                // no folder or no file, the result is an empty string.
                FileInfo[] files = di.GetFiles("*.htm");
                if (files.Length > 0)
                {
                    // FileShare.ReadWrite lets the file open even while another program holds it
                    // for writing.
                    using (FileStream fs = new FileStream(files[0].FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs, Encoding.Default))
                        {
                            sSign = sr.ReadToEnd();
                            if (!string.IsNullOrEmpty(sSign))
                            {
                                // Rewrites relative image-folder links as absolute ones so the
                                // images still resolve outside the folder: for Work.htm, the link
                                // Work_files/img.png becomes the signature folder path plus
                                // /Work_files/img.png.
                                string sImgName = files[0].Name.Replace(files[0].Extension, string.Empty);
                                sSign = sSign.Replace(sImgName + "_files/", sSignFolder + "/" + sImgName + "_files/");
                            }
                        }
                    }
                }
            }
            return sSign;
        }

        public static bool SendEmail(string sFilePath)
        {
            // Loading settings and writing the XML sit outside the try, so their exceptions reach
            // the caller instead of the message box.
            LoadSettings();

            // write settings to xml
            string sXmlPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\newemail.xml";
            XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(EmailMsg));
            using System.IO.TextWriter textWriter = new System.IO.StreamWriter(sXmlPath);
            EmailMsg msg = new EmailMsg();
            msg.EmailType = "1";    // Send Pickup file 
            msg.FilePath = sFilePath;
            msg.Body = sBody;
            msg.Subject = sSubject;
            msg.IsBodyText = bBodyText;
            msg.HTML = sHTML;
            msg.Attach = sAttach;
            msg.IsSignature = bSignature;
            msg.ProdName = prodName;
            msg.IsModal = bModal;
            writer.Serialize(textWriter, msg);
            // Closed before the helper starts, so the XML is complete on disk.
            textWriter.Close();

            try
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SendEmail.exe");
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // Both outputs are read before the wait, so the helper never blocks on a full pipe.
                Task<string> err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
                // Returns true once the helper has exited; its exit code and output are not
                // examined.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to create email in Outlook with error : " + ex.Message);
                return false;
            }
        }
    }
}
