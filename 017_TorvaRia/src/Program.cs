/*
 * Command-line tool that digitally signs a PDF file in place and reports the outcome through its
 * exit code. Main logs the arguments and calls Sign, which copies the 19 positional arguments into
 * static fields. SignDirect reads those fields to load the document, pick the page, compute the
 * signature rectangle, build the visible text and image, load the certificate by serial number and
 * write the signed bytes back over the input file. Because the static fields are shared state,
 * SignDirect only works after Sign has filled them.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Reflection; 
using SignLib;
using SignLib.Pdf;
using SignLib.Certificates;
using DebenuPDFLibraryDLL1016;

namespace TorvaRia
{
    class Program
    {
        /// <summary>
        /// Sign overwrites every one of these defaults before SignDirect reads them.
        /// </summary>
        static String sPath = "";
        static String sSN = "";
        static String sPIN = "";
        static Boolean bVisible = false;
        static int nLeft = 0;
        static int nTop = 0;
        static int nWidth = 50;
        static int nHeight = 50;
        static Boolean bRelative = false;
        static Boolean bRightToLeft = false;
        static int nPage = 1;
        static String sReason = "";
        static String sLocation = "";
        static String sInfo = "";
        static String sBy = "";
        static Boolean bDate = false;
        static String sImagePath = "";
        static int nImageView = 0;
        static int nTimeout = 30000;
        static String serialNumber = "YOUR_SIGNLIB_SERIAL_NUMBER"; 
        static String sCerPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "cer.txt";
        static String sLastSerialNumber;

        static void Main(string[] args)
        {
            try
            {
                // This local shadows the static sInfo field, so building the logged argument line
                // leaves the contact information untouched.
                String sInfo = "";
                for (int i = 0; i < args.Count(); i++)
                {
                    // Index 2 is the PIN that SignDirect hands to the smart card, so it is kept
                    // out of the log.
                    if (i != 2)
                    {
                        sInfo += args[i] + ",";
                    }
                }
                Log.Write2Log(sInfo);
                int result = Sign(args);
                if (result == 0)
                {
                    Log.Write2Log("Successfully signed");
                    Console.WriteLine("Successfully signed");
                }
                else
                {
                    Log.Write2Log("Failed to sign");
                    Console.WriteLine("Failed to sign");
                }
                // The exit code is 0 on success and -1 when SignDirect fails or any exception
                // reaches the catch below.
                Environment.Exit(result);
            }
            catch (Exception e)
            {
                Log.Write2Log("Sign Failed with error : " + e.Message);
                Console.WriteLine("Sign Failed with error : " + e.Message);
                Environment.Exit(-1);
            }
       }

        /// <summary>
        /// Arguments are read strictly by position, indexes 0 through 18. Fewer than 19 throws
        /// IndexOutOfRangeException, and a non-numeric value in an integer slot throws
        /// FormatException; both end in Main's catch with exit code -1. Each flag is true only for
        /// the exact string "1".
        /// </summary>
        public static int Sign(string[] args)
        {
            sPath = args[0];
            sSN = args[1];
            sPIN = args[2];
            bVisible = (args[3] == "1") ? true : false;
            nLeft = Convert.ToInt32(args[4]);
            nTop = Convert.ToInt32(args[5]);
            nWidth = Convert.ToInt32(args[6]);
            nHeight = Convert.ToInt32(args[7]);
            bRelative = (args[8] == "1") ? true : false;
            bRightToLeft = (args[9] == "1") ? true : false;
            nPage = Convert.ToInt32(args[10]);
            sReason = args[11];
            sLocation = args[12];
            sInfo = args[13];
            sBy = args[14];
            bDate = (args[15] == "1") ? true : false;
            sImagePath = args[16];
            nImageView = Convert.ToInt32(args[17]);
            nTimeout = Convert.ToInt32(args[18]);

            return SignDirect();
        }
        private static int SignDirect()
        {

            PdfSignature pdf = new PdfSignature(Program.serialNumber);
            try
            {
                pdf.LoadPdfDocument(sPath);
            }
            catch (Exception)
            {
                throw;
            }
            pdf.HashAlgorithm = HashAlgorithm.SHA256;
            // Page 0 means every page and -1 means the last page. In both cases nPage is set to a
            // real page number, because it is used below to read the page size and to select the
            // page for relative scaling.
            if (nPage == 0)
            {
                pdf.SignatureAppearsOnAllPages = true;
                nPage = 1;
            }
            else if (nPage == -1)
            {
                pdf.SignaturePage = pdf.DocumentProperties.NumberOfPages;
                nPage = pdf.DocumentProperties.NumberOfPages;
            }
            else
            {
                // A page number past the end falls back to page 1, e.g. 5 on a 3-page document.
                if (pdf.DocumentProperties.NumberOfPages < nPage)
                {
                    nPage = 1;
                }
                pdf.SignaturePage = nPage;
            }

            Point point = pdf.DocumentProperties.DocumentPageSize(nPage);
            double left = Convert.ToDouble(nLeft);
            double top = Convert.ToDouble(nTop);
            double height = Convert.ToDouble(nHeight);
            double width = Convert.ToDouble(nWidth);

            if (bRelative == true)
            {
                // Relative mode needs a second PDF library loaded from a DLL beside the assembly;
                // if loading or unlocking fails, the method returns -1 without signing.
                PDFLibrary myPDFLibrary = new PDFLibrary(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DebenuPDFLibraryDLL1016.dll");
                if (myPDFLibrary.LibraryLoaded() == false)
                {
                    Console.WriteLine("Debenu library not loaded");
                    return -1;
                }
                myPDFLibrary.UnlockKey("YOUR_DEBENU_UNLOCK_KEY");
                if (myPDFLibrary.Unlocked() == 0)
                {
                    Console.WriteLine("Wrong debenu unlock key");
                    return -1;
                }
                myPDFLibrary.LoadFromFile(sPath, "");
                myPDFLibrary.SelectPage(nPage);
                double pageHeight = myPDFLibrary.PageHeight();
                double pageWidth = myPDFLibrary.PageWidth();


                double debenuWith = 841;
                // Relative coordinates are scaled by the page height divided by 841; e.g. a page
                // height of 1682 gives rate 2, so left 100 becomes 200 and height 50 becomes 100.
                double rate = pageHeight / debenuWith;


                left *= rate;
                top *= rate;
                height *= rate;
                width *= rate;

            }


            short posleft = Convert.ToInt16(left); //Left 
            // The vertical position is flipped to count from the bottom edge: with a page size Y
            // of 842, top 100 and height 50, the rectangle starts at 692. Each Convert.ToInt16
            // throws OverflowException for values outside the short range.
            short postop = Convert.ToInt16(point.Y - Convert.ToInt16(top) - Convert.ToInt16(height)); //Top

            short poswidth = Convert.ToInt16(width);
            short posheight = Convert.ToInt16(height);
            pdf.SignatureAdvancedPosition = new Rectangle(posleft, postop, poswidth, posheight);

            pdf.VisibleSignature = bVisible;
            if (bVisible == true)
            {
                pdf.SigningReason = sReason;
                pdf.SigningLocation = sLocation;

                // The image is used only if the path is non-empty and the file exists; otherwise
                // it is silently skipped. nImageView -1 gives image only, 1 gives image and text,
                // and any other value makes the image a background.
                if (sImagePath.Length > 0)
                {
                    if (File.Exists(sImagePath) == true)
                    {
                        pdf.SignatureImage = System.IO.File.ReadAllBytes(sImagePath);
                        switch (nImageView)
                        {
                            case -1:
                                pdf.SignatureImageType = SignLib.Pdf.SignatureImageType.ImageWithNoText;
                                break;
                            case 1:
                                pdf.SignatureImageType = SignLib.Pdf.SignatureImageType.ImageAndText;
                                break;
                            default:
                                pdf.SignatureImageType = SignLib.Pdf.SignatureImageType.ImageAsBackground;
                                break;
                        }
                    }
                }
                // Lines are added in a fixed order, each ending with CRLF, and only for non-empty
                // values, so with nothing set the signature text is empty.
                String sText = "";
                if (sBy != "")
                {
                    sText = "Signed by:" + sBy + "\r\n";
                }
                if (sLocation != "")
                {
                    sText = sText + "Signing Location:" + sLocation + "\r\n";
                }
                if (sInfo != "")
                {
                    sText = sText + "Contact Information:" + sInfo + "\r\n";
                }
                
                if (sReason != "")
                {
                    sText = sText + "Signing Reason:" + sReason + "\r\n";
                }
                if (bDate == true)
                {
                    sText = sText + "Date:" + DateTime.Now.ToString("yyyy.MM.dd HH:mm") + "\r\n";
                }
                pdf.SignatureText = sText;

                if (bRightToLeft == true)
                    pdf.TextDirection = TextDirection.RightToLeft;
                else
                    pdf.TextDirection = TextDirection.Normal;

            }

            pdf.DigitalSignatureCertificate = DigitalCertificate.LoadCertificate(false, DigitalCertificateSearchCriteria.SerialNumber, sSN);

            // If the first lookup by serial number returns null, the same lookup is retried with
            // an extra true argument.
            if (pdf.DigitalSignatureCertificate == null)
            {
                pdf.DigitalSignatureCertificate = DigitalCertificate.LoadCertificate(false, DigitalCertificateSearchCriteria.SerialNumber, sSN, true);
            }

            // The PIN must be in place on this static property before ApplyDigitalSignature runs.
            DigitalCertificate.SmartCardPin = sPIN;
            // The signed bytes overwrite the input file at sPath; if ApplyDigitalSignature throws,
            // WriteAllBytes never runs and the original file is left as it was.
            File.WriteAllBytes(sPath, pdf.ApplyDigitalSignature());
            return 0;

        }
    }
}
