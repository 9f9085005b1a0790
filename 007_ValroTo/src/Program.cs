/*
 * Signs a PDF through a remote signing service, driven by positional command-line arguments. Main
 * calls Sign with the primary and secondary URLs, and if that returns false it calls Sign once
 * more with the two swapped. The exit code is the result code from the last call. Sign reads the
 * page height with iTextSharp to scale the signature box, checks service status, logs in, and then
 * sends the file with retries. On success it overwrites the input file with the signed bytes.
 * Progress and errors go to both the console and the log.
 */
using System;
using System.IO;
using iTextSharp.text.pdf;
using com.evvirio.prosigner.api;
using com.evvirio.prosigner.api.utils;
using ValroTo.Utils;
using System.Threading;

namespace ValroTo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]


        static int Main(string[] args)
        {

            // At least 24 arguments are required. Main reads indexes 16 and 17, and Sign reads up
            // to index 23, so a shorter array throws before any signing starts.
            String PrimaryURL = args[16];                 //Primary server URL
            String SecondaryURL = args[17];               //Secondary server URL


            int ret = 0;
            // ret holds the code from whichever call ran last. It is 0 when the first call
            // succeeds. Otherwise the fallback's code replaces the first one, and that code is 0
            // if the fallback succeeds.
            if (!(Sign(PrimaryURL, SecondaryURL, args, out ret))) {
                Sign(SecondaryURL, PrimaryURL, args, out ret);
            }
        
            return ret;


        }

        /// <summary>
        /// Returns true only when the signed file was written back. nRet is 0 on success; otherwise
        /// it holds the service's inner code or the caught exception's HResult. Any false return,
        /// including a failed status check or login, makes Main try again with the URLs swapped.
        /// </summary>
        static bool Sign (String szPrimURL, String szSecURL, string [] args , out int nRet)
        {

            nRet = 0;
            String szMessage = "";
            // argument and their default values
            String szFilePath = args[0];                    //Path of file to be signed . Pass only .pdf  
            // This height is kept when the PDF cannot be read, which makes the scale factor below
            // 842/841, about 1.0012.
            double pageHeight = 842;
            String szSubFilter = args[1];
            String szCsp = args[2];
            // These conversions run before the try block, so a non-numeric value throws out of
            // Sign and Main instead of being logged.
            double x = Convert.ToDouble(args[3]);               //pdf Sign location x cordinate 
            double y = Convert.ToDouble(args[4]);               //pdf Sign location y cordinate 
            double width = Convert.ToDouble(args[5]);           //pdf Sign location width 
            double height = Convert.ToDouble(args[6]);          //pdf Sign location height
            bool Absolute = args[7] == "1";//x,y,width,height are aboslute or factor specific ?

            int nSigPage = Convert.ToInt32(args[8]);
            String SigPage = "";
            // 0 signs the last page, -1 all pages. Every other value signs the first page.
            switch (nSigPage)
            {
                case 0:
                    SigPage = "last";
                    break;
                case -1:
                    SigPage = "all";
                    break;
                case 1:
                    SigPage = "first";
                    break;
                default:
                    SigPage = "first";
                    break;
            }

  
            try
            {

                // Detect page height 
                try
                {
                    PdfReader pdfReader = new PdfReader(szFilePath);
                    // Only nSigPage 0 measures the last page. Every other value, including -1 for
                    // all pages, measures page 1.
                    if (nSigPage == 0)
                    {
                        int numberOfPages = pdfReader.NumberOfPages;
                        iTextSharp.text.Rectangle mediaBox = pdfReader.GetPageSize(numberOfPages);
                        pageHeight = mediaBox.Height;

                    }
                    else
                    {
                        iTextSharp.text.Rectangle mediaBox = pdfReader.GetPageSize(1);
                        pageHeight = mediaBox.Height;
                    }
                    pdfReader.Close();
                }
                catch (Exception ex)
                {
                    Log.Write2Log("Unable to detect number of pages and dimentions of page of document " + szFilePath + " with error : " + ex.Message);
                    // Falling back to the first page lets signing continue with the default
                    // height.
                    SigPage = "first";
                    nSigPage = 1;
                }

                if (Absolute == true)
                {
                    // All four box values are scaled by page height over 841. For a page 1682
                    // units tall the factor is 2, so x = 100 becomes 200. When the flag is clear,
                    // the values are used unchanged.
                    double Factor = pageHeight / 841;
                    x = x * Factor;
                    y = y * Factor;
                    width = width * Factor;
                    height = height * Factor;
                }

                //Reason for signing 
                String szSignReason = args[9];

                // signing location e.g. New Delhi
                String szSignLocation = args[10];

                // contact identifier of person signing e.g. email address
                String szSignerContact = args[11];

                //Path of JPG file to be used as signature image
                String szImagePath = args[12];

                bool VisibleImageOnly = args[13] == "1";
                int retryInterval = Convert.ToInt32(args[14]);
                int numRetries = Convert.ToInt32(args[15]);

                // args[20] is cast directly to SERVER_MODE. args[21], args[22] and args[23] below
                // become the operation mode, certificate and region passed to the service's Sign
                // call.
                int nServer = Convert.ToInt32(args[20]);

              

                PSSignerAPI service = new PSSignerAPI(szPrimURL, szSecURL , 60000 , (SERVER_MODE)nServer , true  );
                 // A failed status check returns false before login, with nRet and the message
                 // taken from the status result.
                 APIStatusResult r = service.Status();
                 if ( r.IsSuccess())
                 {
                     System.Console.WriteLine("Service is UP , status: " + r.status + ", Version: " + r.version);
                     Log.Write2Log("ValroTo Service is UP , status: " + r.status + ", Version: " + r.version);
                 }
                 else
                 {
                     nRet = r.innercode;
                     szMessage = r.innerErrorMessage;
                     System.Console.WriteLine("ValroTo Service failed for file " + szFilePath + " with error : " + nRet + " - "+ szMessage);
                     Log.Write2Log("ValroTo Service failed for file " + szFilePath + " with error : " + nRet + " - " + szMessage);

                     return false;
                 }



              


                    // create signature configuration for signing 
                    SigFormat format = new SigFormat();
                    format.Contact = szSignerContact;
                    format.Reason = szSignReason;
                    format.sigpage = SigPage;
                    format.Location = szSignLocation;
                    // The image path must point to a readable file. A read failure throws and is
                    // reported by the general handler at the end.
                    format.ImageBase64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(szImagePath));
                    format.ImageOnly = VisibleImageOnly;
                    // The scaled doubles are truncated toward zero by the cast, so 200.9 becomes
                    // 200.
                    format.xCordinate = (int)x;
                    format.yCordinate = (int)y;
                    format.imageHeight = (int)height;
                    format.imageWidth = (int)width;

                    // create info and image files in byte arrays to be sent to server
                    byte[] file = System.IO.File.ReadAllBytes(szFilePath);

                // The login ID and password come from args[18] and args[19].
                String szID = args[18];
                String szPass = args[19];

                // login to service 
                ValroTo.Utils.APILoginResult loginResult = service.APILogin(szID, szPass);
                    if (!(loginResult.IsSuccess()))
                    {
                        nRet = loginResult.innercode;
                        szMessage = loginResult.innerErrorMessage;
                        System.Console.WriteLine("API Login Failure with Error : " + nRet + " - " + szMessage);
                        Log.Write2Log("ValroTo API Login Failure with Error : " + nRet + " - " + szMessage);
                        return false;
                    }

                    // read input file contents in byte array to be sent to service
                    // The file is read once. The same bytes are sent on every retry.
                    byte[] fileBuffer = System.IO.File.ReadAllBytes(szFilePath);


                    bool bRet = false;
                    
                    // If numRetries is zero or negative the loop never runs, bRet stays false and
                    // nRet stays 0, which leads to the unknown-error message below.
                    for (int nIter = 0; nIter < numRetries; nIter++)
                    {
                        ValroTo.Utils.APISignResult ret = null;

                        //// invoke Sign operation of service 
                        System.IO.FileInfo fi = new System.IO.FileInfo(szFilePath);
                        String szFileName = fi.Name;

                        // These three arguments are parsed on every attempt. A bad value throws
                        // into the general handler instead of ending only this attempt.
                        int op_mode = Convert.ToInt32(args[21] );
                        int nRegion = Convert.ToInt32(args[23]);
                        int nCert = Convert.ToInt32(args[22]);

                            ret = service.Sign(loginResult, szSubFilter, nRegion, szCsp,
                                         fileBuffer,
                                         (OPERATION_MODE)op_mode, null, nCert, format, szFileName);

                            if (ret.IsSuccess())
                            {

                                // The signed document overwrites the input file in place, so the
                                // caller's path then holds the signed PDF.
                                System.IO.File.WriteAllBytes(szFilePath, ret.GetFile());
                                System.Console.WriteLine("File signed and saved to: " + szFilePath);
                                Log.Write2Log("File signed and saved to: " + szFilePath);
                                bRet = true;
                                nRet = 0;
                                szMessage = "";
                                break;
                            }
                            else
                            {
                                // The wait follows every failed attempt, including the last one. A
                                // run that never succeeds therefore sleeps numRetries times
                                // retryInterval milliseconds in total.
                                Thread.Sleep(retryInterval);
                                nRet = ret.innercode;
                                szMessage = ret.innerErrorMessage;
                            }
                      
                        }

                        if (!(bRet))
                        {
                            // A code of 0 here means no attempt recorded an error code, as when
                            // the loop did not run.
                            if (nRet == 0)
                            {
                                System.Console.WriteLine("Unknown Error: Unable to sign file " + szFilePath);
                                Log.Write2Log("Unknown Error: Unable to sign file " + szFilePath);
                            }
                            else
                            {
                                System.Console.WriteLine("Unable to sign file " + szFilePath + " With error :" + nRet + " - " + szMessage);
                                Log.Write2Log("Unable to sign file " + szFilePath + " With error :" + nRet + " - " + szMessage);
                            }
                            return false;
                        }

                return true;
            }
                catch (APIException ex)
                {
                System.Console.WriteLine(Message(ex));
                Log.Write2Log("Unable to sing file " + szFilePath + " With Error: " + Message(ex));
                nRet = ex.HResult;
                return false;
                }
                catch (Exception ex)
                {
                    // This handler also catches failures from reading the files and from parsing
                    // arguments inside the try block.
                    System.Console.WriteLine("Unknown Error: " + ex.Message);
                    Log.Write2Log("Unable to sign file " + szFilePath + " With Error: " + ex.Message);
                    nRet = ex.HResult;
 
                return false;
                }
            }

            /// <summary>
            /// Maps the HResult codes listed below to fixed descriptions. Any other code falls back
            /// to the exception's full ToString text.
            /// </summary>
            private static String Message(APIException ex)
            {

                switch (ex.HResult)
                {
                    case 608:
                        return "Unable to connect to server";
                    case 308:
                        return "Wrong User ID";
                case 103:
                     case 110:
                case 306:
                      return "Wrong Password";
                 case 20:
                     return "General Error";
                       default:
                       return ex.ToString();
            }
            }
        }

    }
