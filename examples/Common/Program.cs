/*
 * Drives the Common library once from the command line. The paths are made absolute before the
 * working folder moves, and every setting is assigned on a Configure bound to an ini file beside
 * the executable. A second Configure built on that same file is then printed, so what persisted
 * can be compared with what was set. The PDF then goes through SignUtility.Sign,
 * EmailUtility.SendEmail and EmailUtility.SendLicense in that order, with each result printed. The
 * exit code is 1 for wrong usage, 2 when signing fails and 0 otherwise.
 */
using System;
using System.IO;
using Common;

namespace CommonExample
{
    // Calls Common as the settings program (001) and the printer do: writes the settings, reads them back, signs a
    // PDF by the chosen sign type, mails it through SendEmail.exe and sends a licence request.
    class Program
    {
        static int Main(string[] args)
        {
            // Seven arguments add the server url, user and password, and only then are the server
            // settings below assigned.
            if (args.Length != 4 && args.Length != 7)
            {
                Console.WriteLine("Usage: Common.Example.exe <pdf> <image> <sign type 2|3|4> <licence by outlook|smtp> [<server url> <user> <password>]");
                return 1;
            }
            // Resolved before the current directory changes, so relative arguments still mean the
            // caller's folder.
            string sPdf = Path.GetFullPath(args[0]);
            string sImage = Path.GetFullPath(args[1]);
            // The printer runs in its own folder, where SendEmail.exe is.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string sIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENVIRENPrinter.ini");

            Configure config = new Configure(sIni);
            config._Language = (int)Language.English;
            config._Email = 1;
            config._Subject = "Signed document";
            config._BodyType = 0;
            // The doubled backslashes put the characters \r\n into the text, not a line break.
            config._Body = "Hello,\\r\\nthe signed document is attached.";
            config._LicenseEmail = "me@customer.example";
            config._SignType = Convert.ToInt32(args[2]);
            config._PIN = CryptUtility.Encrypt("0000001234", "CRYPT_KEY_PLACEHOLDER");
            config._SerialNumber = SignUtility.GetSerialNumber("0000001234", "");
            config._Visible = 1;
            config._Left = config._IOLeft = config._SLLeft = 100;
            config._Top = config._IOTop = config._SLTop = 100;
            config._Width = config._IOWidth = config._SLWidth = 150;
            config._Height = config._IOHeight = config._SLHeight = 50;
            config._Page = config._IOPage = "-1";
            config._Reason = config._SLReason = "Approval";
            config._Location = config._SLLocation = "Tel Aviv";
            config._ImagePath = config._IOImagePath = config._SLImagePath = sImage;
            config._SLLastPage = 1;
            if (args.Length == 7)
            {
                config._SLPrimaryURL = config._SLSecondaryURL = args[4];
                config._SLUserID = args[5];
                config._SLPassword = CryptUtility.Encrypt(args[6], "CRYPT_KEY_PLACEHOLDER");
            }

            // Builds a new object on the same ini path, replacing the one just filled, so the
            // values printed next are whatever that file now holds.
            config = new Configure(sIni);
            Console.WriteLine("Settings read back: sign type " + config._SignType + ", serial number " + config._SerialNumber + ", subject " + config._Subject);

            string sErr = "";
            bool bSigned = SignUtility.Sign(sPdf, ref sErr, 1);
            Console.WriteLine("Sign: " + bSigned + (sErr.Length > 0 ? " - " + sErr : ""));
            Console.WriteLine("SendEmail: " + EmailUtility.SendEmail(sPdf));
            Console.WriteLine("SendLicense: " + EmailUtility.SendLicense("LICENSE-REQUEST-1", "Dana", "Acme", args[3] == "smtp"));
            Console.WriteLine("Mails written to " + Path.Combine(Path.GetTempPath(), "Outlook"));
            return bSigned ? 0 : 2;
        }
    }
}
