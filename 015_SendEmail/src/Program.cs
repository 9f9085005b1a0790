/*
 * Reads settings from newemail.xml next to the executable and either prepares an Outlook message
 * for the user or sends a license key by email. Main deserializes the XML into EmailMsg, copies
 * its values into the static fields of Program, loads the user's HTML signature when asked, then
 * calls SendEmail when EmailType is "1" and SendLicense otherwise. Those static fields are the
 * only channel between Main and the two senders, so Main must fill them before either call. Main
 * catches any exception, prints its message and returns -1; success returns 0.
 */
using System;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Net.Mail;
using System.Net;
using System.Windows.Forms;

namespace SendEmail
{
    /// <summary>
    /// XmlSerializer maps each public field to an element of the same name; a missing element
    /// leaves a string null and a bool false.
    /// </summary>
    public class EmailMsg
    {
        public string EmailType;
        public string Subject;
        public string FilePath;
        public bool IsBodyText = false;
        public string Body;
        public string HTML;
        public string Attach;  
        public bool IsSignature = false;  
        public string LicenseEmail;
        public string Name;
        public string Company;
        public bool IsSMTP =false;
        public string ProdName;
        public bool IsModal = false;
    }


   
    class Program
    {
        /// <summary>
        /// Shared state filled by Main and read by SendEmail and SendLicense instead of parameters.
        /// </summary>
        private static string sSubject;
        private static bool bBodyText = false;
        private static string  sBody;
        private static string sHTML;
        private static string sAttach;
        private static string sLicenseEmail;
        private static string sSignature;
        /// <summary>
        /// Main overwrites this from ProdName right after deserializing, before either send method
        /// runs.
        /// </summary>
        private static string sProdName = "TORDALOR";
        private static bool bModal = false;
        static int Main(string[] args)
        {
            // The settings file is looked up beside the running assembly, not in the current
            // working directory.
            string strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "newemail.xml";
            XmlSerializer settingsSerializer = new XmlSerializer(typeof(EmailMsg));
            try
            {
                FileStream myFileStream = new FileStream(strPath, FileMode.Open);
                EmailMsg mySettings = (EmailMsg)settingsSerializer.Deserialize(myFileStream);
                sProdName = mySettings.ProdName;
                // Only the exact string "1" selects the compose path; any other value, including a
                // missing EmailType, sends a license.
                if (mySettings.EmailType == "1")
                {
                    string sFilePath = mySettings.FilePath;
                    sSubject = mySettings.Subject;
                    bBodyText = mySettings.IsBodyText;
                    // Turns the literal four-character sequence backslash r backslash n from the
                    // XML into a real line break, so "Hi\r\nBye" becomes two lines; a missing Body
                    // throws here and Main returns -1.
                    sBody = mySettings.Body.Replace("\\r\\n", "\r\n");
                    sHTML = mySettings.HTML;
                    sAttach = mySettings.Attach;
                    sSignature = "";
                    if (mySettings.IsSignature)
                    {
                        sSignature = ReadSignature();
                    }
                    bModal = mySettings.IsModal;
                    SendEmail(sFilePath);
                }
                else
                {

                    sLicenseEmail = mySettings.LicenseEmail;
                    string sLicenseKey = mySettings.Body;
                    string sName = mySettings.Name;
                    string sCompany = mySettings.Company;
                    bool bSMTP = mySettings.IsSMTP;
                    sSignature = "";
                    if (mySettings.IsSignature)
                    {
                        sSignature = ReadSignature();
                    }
                    SendLicense(sLicenseKey, sName, sCompany, bSMTP);

                }
                return (0);

            }
            catch (System.Exception e)
            {
                // Errors from both paths end here, including those SendEmail rethrows and the
                // wrapped ones from SendLicense.
                Console.WriteLine(e.Message);
                return -1;
            } 
        }

     

        public static bool SendEmail(string sFilePath)
        {
            // Several attachments arrive as one comma-separated string: "a.pdf,,b.doc" gives three
            // entries, and the empty middle one is skipped below.
            string[] sFiles = sFilePath.Split(',');
            try
            {

               
               
                Microsoft.Office.Interop.Outlook.Application oApp = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.MailItem oMsg = oApp.CreateItem(OlItemType.olMailItem);
                // Create mail message
                oMsg.Subject =sSubject; 
                oMsg.HTMLBody =sBody;
                oMsg = oApp.CreateItem(OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
                oMsg.Importance = OlImportance.olImportanceHigh;
                foreach (string sFile in sFiles)
                {
                    // Entries that are empty or name no existing file are skipped silently rather
                    // than failing the message.
                    if ((sFile.Length>0) && (System.IO.File.Exists(sFile)))
                    {
                        oMsg.Attachments.Add(sFile, OlAttachmentType.olEmbeddeditem, 1, System.IO.Path.GetFileName(sFile));
                        }
                    }

                // Attach adds one more file on top of the FilePath list, under the same existence
                // check.
                if ((sAttach.Length > 0) && (System.IO.File.Exists(sAttach)))
                {
                    oMsg.Attachments.Add(sAttach, OlAttachmentType.olEmbeddeditem, 1, System.IO.Path.GetFileName(sAttach));
                }
                // Picks the body: when IsBodyText is false, the file named by HTML is read and the
                // signature appended; otherwise the text body becomes HTML if a signature exists
                // or it contains '<' (so "Hi <b>Tom</b>" is HTML), else it is set as plain text.
                if (!bBodyText)
                {

                    oMsg.BodyFormat = OlBodyFormat.olFormatHTML;
                    oMsg.HTMLBody= System.IO.File.ReadAllText(sHTML) +sSignature;
                  
                }
                else if ((sSignature.Length > 0) || (sBody.IndexOf('<')>=0))
                {
                    oMsg.BodyFormat = OlBodyFormat.olFormatHTML;

                    oMsg.HTMLBody = sBody + sSignature;
                }
                else
                {
                    oMsg.Body = sBody;
                }
                // Subject is assigned on the item that is saved and shown.
                oMsg.Subject = sSubject;


                // Save
                oMsg.Save();
                // Display(true) opens the message modally and blocks until the user closes it;
                // false returns at once.
                if (bModal)
                {
                    oMsg.Display(true);
                }
                else
                {
                    oMsg.Display(false);
                }
               return true;
            }
            catch (System.Exception e)
            {
                // The user sees a dialog, and the rethrow still lets Main report the failure and
                // return -1.
                MessageBox.Show("Failed to create email in Outlook  with error  : " + e.Message);
                throw;
            }
           
        }

        public static string ReadSignature()
        {
            // Signatures are looked for in the Microsoft\Signatures folder under the roaming
            // application data directory.
            string sSignFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Signatures";
            string sSign="";
            System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(sSignFolder);
           
            if (info.Exists)
            {
                
             
                // Only the first .htm file GetFiles returns is used; with none, or no folder, the
                // result is an empty string.
                System.IO.FileInfo[] files = info.GetFiles("*.htm");
                if (files.Length > 0)
                {
                  
                    // FileShare.ReadWrite lets the file be read even while another process has it
                    // open for writing.
                    using (System.IO.FileStream source = new System.IO.FileStream(files[0].FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(source, System.Text.Encoding.Default))
                        { 
                            sSign = streamReader.ReadToEnd();
                            if (!string.IsNullOrEmpty(sSign))
                            {
                                // Relative image paths are made absolute so they still resolve
                                // once the HTML sits inside a message: for Work.htm,
                                // "Work_files/img.png" becomes the signature folder plus
                                // "/Work_files/img.png".
                                string sImgName = files[0].Name.Replace(files[0].Extension, string.Empty);
                                sSign = sSign.Replace(sImgName + "_files/", sSignFolder + "/" + sImgName + "_files/");
                            }
                            return sSign;
                        }
                        }
                   
                }
            }
         
            return sSign;
        }

        public static bool SendLicense(string sKey, string sName, string sCompany, bool bSMTP)
        {
            Microsoft.Office.Interop.Outlook.MailItem email;

            try
            {
                // The SMTP path sends directly on port 587 with SSL and never opens Outlook, so no
                // signature is added.
                if (bSMTP)
                {
                    
                    
                    // For this product name a different sender account is used and the key goes to
                    // a fixed license address; every other product name falls through to the block
                    // below.
                    if (sProdName == "PIDPrinter")
                    {
                        MailMessage mail = new MailMessage();
                        SmtpClient SmtpServer = new SmtpClient();
                        SmtpServer.Port = 587;
                        SmtpServer.Host = "smtp.gmail.com";
                        SmtpServer.EnableSsl = true;
                        SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                        SmtpServer.UseDefaultCredentials = false;
                        SmtpServer.Credentials = new System.Net.NetworkCredential("callcenter@vendor-a.example", "SMTP_PASSWORD_PLACEHOLDER");

                        // The From address comes from LicenseEmail in the settings, while the
                        // login is the fixed account above.
                        mail.From = new MailAddress(sLicenseEmail);
                        mail.To.Add(new MailAddress("license-inbox@mail.example"));
                        mail.IsBodyHtml = true;
                        mail.Subject = "רישיון חדש ל" + sProdName + " - " + sName + " " + sCompany;
                        mail.Body = sKey;
                        SmtpServer.Send(mail);
                        return true;
                    }
                    MailMessage mail1 = new MailMessage();
                    SmtpClient SmtpServer1 = new SmtpClient();
                    SmtpServer1.Port = 587;
                    SmtpServer1.Host = "smtp.gmail.com";
                    SmtpServer1.EnableSsl = true;
                    SmtpServer1.UseDefaultCredentials = false;
                    SmtpServer1.Credentials = new System.Net.NetworkCredential("callcenter@vendor-b.example", "SMTP_PASSWORD_PLACEHOLDER");
                    
                    mail1.From = new MailAddress(sLicenseEmail);
                    // Here the message is sent back to the same LicenseEmail address it is sent
                    // from.
                    mail1.To.Add(new MailAddress(sLicenseEmail));
                    mail1.IsBodyHtml = true;
                    mail1.Subject = "רישיון חדש ל" + sProdName + " - " + sName + " " + sCompany;
                    mail1.Body = sKey;
                    
                    SmtpServer1.Send(mail1);
                    return true;
                }
                var outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                email = outlookApp.CreateItem(OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem ;
                email.BodyFormat = OlBodyFormat.olFormatHTML;
                // The key is put straight into the HTML body followed by the signature, so any
                // markup in the key is rendered.
                email.HTMLBody = sKey + sSignature;

                   // The recipient is always this fixed address; the LicenseEmail value from the
                   // settings is replaced.
                   sLicenseEmail = "licensing@vendor-b.example";
                email.Recipients.Add(sLicenseEmail);
                email.Subject = "רישיון חדש ל" + sProdName + " - " + sName + " " + sCompany;
                email.Save();
                // The modal Display waits for the user to close the window, and Send is only
                // called after that.
                email.Display(true);
                email.Send();
                return true;
            }
            catch (System.Exception e)
            {
                // Wraps the failure with a prefixed message and keeps the original as the inner
                // exception for Main to report.
                throw new System.Exception("Failed to send email : " + e.Message, e);
            }
        }

    }

    }
