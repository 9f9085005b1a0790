using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Common
{
    /// <summary>
    /// Signs a PDF in place by the sign type of ZENVIRENPrinter.ini beside this library: 2 hands the direct-sign
    /// settings to TorvaRia.exe, 3 stamps the image itself, 4 hands the server settings to ValroTo.exe; both programs
    /// sit beside this library. Signature number n moves the signature by n - 1 times the configured offsets.
    /// </summary>
    public static class SignUtility
    {
        /// <summary>
        /// The key the settings program encrypts _PIN and _SLPassword with.
        /// </summary>
        private const string sCryptKey = "CRYPT_KEY_PLACEHOLDER";
        /// <summary>
        /// TorvaRia's own timeout, in ms.
        /// </summary>
        private const int nDirectTimeout = 30000;
        private static X509Certificate2 curCert;

        private static Configure LoadConfig()
        {
            return new Configure(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ZENVIRENPrinter.ini");
        }

        public static bool Sign(string sPath, ref string sErr, int nSigNumber)
        {
            Configure config = LoadConfig();
            switch (config._SignType)
            {
                case 1:
                    sErr = "SafeNet smart-sign is not supported.";
                    return false;
                case 2:
                    string sPIN = ReadPin(config._PIN);
                    string sSN = config._SerialNumber.Length > 0 ? config._SerialNumber : GetSerialNumber(sPIN, config._Certificate);
                    return Run("TorvaRia.exe", nDirectTimeout, ref sErr, sPath, sSN, sPIN, config._Visible.ToString(),
                        (config._Left + (nSigNumber - 1) * config._OffsetHorizontal).ToString(), (config._Top + (nSigNumber - 1) * config._OffsetVertical).ToString(),
                        config._Width.ToString(), config._Height.ToString(), config._Relative.ToString(), config._RTL.ToString(), config._Page,
                        config._Reason, config._Location, config._Information, config._By, config._Date.ToString(), config._ImagePath,
                        config._ImageView.ToString(), nDirectTimeout.ToString());
                case 3:
                    return SignImageOnly(sPath, nSigNumber, false, config._IOPage, config._Relative == 1);
                case 4:
                    return SignValroTo(sPath, ref sErr);
            }
            sErr = "No sign type is set";
            return false;
        }

        /// <summary>
        /// Stamps the image of the image-only settings on the page of those settings ("0" all, "-1" last), or on sPage
        /// when the position was chosen on the document (bDynamic). Left and top are measured from the page's top left;
        /// bRelative scales them and the size by the page height over 841 (A4), as the signers do.
        /// </summary>
        public static bool SignImageOnly(string sPath, int nSigNumber, bool bDynamic, string sPage, bool bRelative)
        {
            Configure config = LoadConfig();
            PdfReader reader = new PdfReader(File.ReadAllBytes(sPath));
            Image image = Image.GetInstance(config._IOImagePath);
            int nPage = Convert.ToInt32(bDynamic ? sPage : config._IOPage);
            int nFirst = nPage == 0 ? 1 : (nPage == -1 ? reader.NumberOfPages : nPage);
            int nLast = nPage == 0 ? reader.NumberOfPages : nFirst;
            using (MemoryStream ms = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(reader, ms);
                for (int i = nFirst; i <= nLast; i++)
                {
                    Rectangle size = reader.GetPageSize(i);
                    float fRate = bRelative ? size.Height / 841 : 1;
                    float fHeight = config._IOHeight * fRate;
                    image.ScaleAbsolute(config._IOWidth * fRate, fHeight);
                    image.SetAbsolutePosition((config._IOLeft + (nSigNumber - 1) * config._OffsetHorizontal) * fRate,
                        size.Height - (config._IOTop + (nSigNumber - 1) * config._OffsetVertical) * fRate - fHeight);
                    stamper.GetOverContent(i).AddImage(image);
                }
                stamper.Close();
                reader.Close();
                File.WriteAllBytes(sPath, ms.ToArray());
            }
            return true;
        }

        /// <summary>
        /// Signs through the signing server, in the client's local mode (the PDF is prepared here with these settings'
        /// position, size, image and reason; the server signs its hash), on the primary server with the secondary as
        /// standby, one try. The user ID and password are both the API login and the signer's crypto user and PIN;
        /// the port, when set, replaces the URLs' port.
        /// </summary>
        public static bool SignValroTo(string sPath, ref string sErr)
        {
            Configure config = LoadConfig();
            string sPass = CryptUtility.Decrypt(config._SLPassword, sCryptKey);
            return Run("ValroTo.exe", config._SLTimeout, ref sErr, sPath, config._SLUserID, sPass,
                config._SLLeft.ToString(), config._SLTop.ToString(), config._SLWidth.ToString(), config._SLHeight.ToString(),
                config._SLRelative.ToString(), config._SLLastPage == 1 ? "0" : "1", config._SLReason, config._SLLocation,
                config._SLContact, config._SLImagePath, config._SLImageOnly.ToString(), "1000", "1",
                ServerUrl(config._SLPrimaryURL, config._SLPort), ServerUrl(config._SLSecondaryURL, config._SLPort),
                config._SLUserID, sPass, "0", "0", "0", "0");
        }

        public static void DeleteCurCert()
        {
            curCert = null;
        }

        /// <summary>
        /// The serial number of the current certificate: the one found last, else the first of the user's
        /// certificates whose subject holds sCert (any, when empty); "" when there is none. The PIN is the card's:
        /// the user's certificate store asks for none.
        /// </summary>
        public static string GetSerialNumber(string sPIN, string sCert)
        {
            if (curCert == null)
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                curCert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.Subject.Contains(sCert));
                store.Close();
            }
            return curCert == null ? "" : curCert.SerialNumber;
        }

        /// <summary>
        /// The stored PIN begins with its expiry, ddMMyy, or "000000" when it is kept for good; an expired PIN is
        /// empty.
        /// </summary>
        private static string ReadPin(string sStored)
        {
            string sPIN = CryptUtility.Decrypt(sStored, sCryptKey);
            DateTime dtExpiry;
            if (sPIN.Length <= 6)
                return sPIN;
            if (sPIN.StartsWith("000000"))
                return sPIN.Substring(6);
            if (DateTime.TryParseExact(sPIN.Substring(0, 6), "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtExpiry))
                return dtExpiry > DateTime.Now.Date ? sPIN.Substring(6) : "";
            return sPIN;
        }

        private static string ServerUrl(string sUrl, string sPort)
        {
            if (sUrl.Length == 0 || sPort.Length == 0)
                return sUrl;
            UriBuilder uri = new UriBuilder(sUrl);
            uri.Port = Convert.ToInt32(sPort);
            return uri.Uri.ToString();
        }

        /// <summary>
        /// Runs a signer beside this library with the arguments and waits up to nTimeout ms; when it fails, its output
        /// is the error.
        /// </summary>
        private static bool Run(string sExe, int nTimeout, ref string sErr, params string[] args)
        {
            Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), sExe);
            p.StartInfo.Arguments = string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(nTimeout))
            {
                p.Kill();
                sErr = sExe + " did not finish in " + nTimeout + " ms";
                return false;
            }
            if (p.ExitCode != 0)
            {
                sErr = output.Result.Trim();
                return false;
            }
            return true;
        }
    }
}
