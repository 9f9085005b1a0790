// Stand-in for the Outlook host program behind Microsoft.Office.Interop.Outlook (COM, Windows only), as 015_SendEmail
// calls it. A mail item's Save, Display and Send write the mail (recipients, subject, body, attachments) as one .eml
// file in <temp folder>/Outlook/ (Path.GetTempPath(), so $TMPDIR on Linux) and print "<verb>: <path>".
using System;
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlImportance { olImportanceHigh = 2 }

    public enum OlAttachmentType { olEmbeddeditem = 5 }

    public enum OlBodyFormat { olFormatHTML = 2 }

    public class Application
    {
        public MailItem CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public class Attachments
    {
        internal readonly List<KeyValuePair<string, string>> Files = new List<KeyValuePair<string, string>>();

        public void Add(string Source, OlAttachmentType Type, int Position, string DisplayName)
        {
            Files.Add(new KeyValuePair<string, string>(Source, DisplayName));
        }
    }

    public class Recipients
    {
        internal readonly List<string> Addresses = new List<string>();

        public void Add(string Name)
        {
            Addresses.Add(Name);
        }
    }

    public class MailItem
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "Outlook", Guid.NewGuid().ToString("N") + ".eml");

        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public OlImportance Importance { get; set; }
        public Attachments Attachments { get; } = new Attachments();
        public Recipients Recipients { get; } = new Recipients();

        public void Save()
        {
            Write("Saved");
        }

        /// <summary>
        /// Modal is ignored and no window opens.
        /// </summary>
        public void Display(bool Modal)
        {
            Write("Displayed");
        }

        public void Send()
        {
            Write("Sent");
        }

        private void Write(string verb)
        {
            MimeMessage msg = new MimeMessage();
            foreach (string address in Recipients.Addresses)
                msg.To.Add(MailboxAddress.Parse(address));
            msg.Subject = Subject ?? "";
            if (Importance == OlImportance.olImportanceHigh)
                msg.Importance = MessageImportance.High;
            BodyBuilder body = new BodyBuilder();
            // Outlook switches BodyFormat to HTML when HTMLBody is set, and this stub does not.
            // HTMLBody is written only when BodyFormat was set to olFormatHTML, and Body
            // otherwise.
            if (BodyFormat == OlBodyFormat.olFormatHTML)
                body.HtmlBody = HTMLBody;
            else
                body.TextBody = Body;
            foreach (KeyValuePair<string, string> file in Attachments.Files)
                body.Attachments.Add(file.Value, File.ReadAllBytes(file.Key));
            msg.Body = body.ToMessageBody();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            msg.WriteTo(path);
            Console.WriteLine(verb + ": " + path);
        }
    }
}
