/*
 * Command-line tool that places a visible signature image on a PDF through a remote signing
 * service. It tries the primary/secondary URL pair first and, if that attempt fails, repeats with
 * the two URLs swapped. Sign reads the page height to optionally rescale coordinates, then checks
 * service status, logs in, opens a session and calls the sign operation up to a retry count,
 * writing the signed bytes back over the input file. Each failing stage stores the service's inner
 * code in nRet, which Main returns as the exit code. A finally block attempts session close and
 * logout whenever the service calls have started.
 */
using com.evvirio.prosigner.api;
using com.evvirio.prosigner.api.utils;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Threading;
using ValroTo.Utils;

namespace ValroTo
{
    static class Program
    {
        /// <summary>
        /// These defaults are used for login unless argument lists longer than 18 entries supply
        /// non-empty overrides in args[18] and args[19].
        /// </summary>
        const string API_ID = "YOUR_API_ID";          // Your API ID  - Configurable
        const string API_CODE = "YOUR_API_CODE";    // Your API Code - Configurable
        static int Main(string[] args)
        {
            Costura.AssemblyLoader.Attach();
            // Arguments are positional. Entries 0-15 describe the file, signature box and retries,
            // and entries 16 and 17 are the server URLs. Lists longer than 18 entries must also
            // carry entries 18-21: credentials, server mode and operation mode.
            string PRIM_URL = args[16];
            string SEC_URL = args[17];

            int nRet = 0;

            // The second call runs only when the first returns false, with the secondary URL
            // promoted to primary. Its nRet replaces the code from the first attempt.
            if (!Sign(PRIM_URL, SEC_URL, args, out nRet))
            {
                Sign(SEC_URL, PRIM_URL, args, out nRet);
            }
            return nRet;
        }

        private static bool Sign(String szPrimURL, String szSecURL, string[] args, out int nRet)
        {
            string szerrormsg = "";
            nRet = 0;
            string szInFile = args[0];
            // Fallback page height, kept when the PDF cannot be read.
            Double pageHeight = 842.0;
            string szSessionContact = args[1];
            string szSessionReason = args[2];
            Double xPos = Convert.ToDouble(args[3]);
            Double yPos = System.Convert.ToDouble(args[4]);
            Double wBox = Convert.ToDouble(args[5]);
            Double hBox = Convert.ToDouble(args[6]);
            bool bConvert = args[7] == "1";
            int nPageOption = Convert.ToInt32(args[8]);
            // Option 0 signs the last page and any other value signs the first. The same choice
            // picks which page's height is read below.
            string szSigPage = nPageOption == 0 ? "last" : "first";

            try
            {
                PdfReader r = new PdfReader(szInFile);
                if (nPageOption == 0)
                {
                    int n = r.NumberOfPages;
                    iTextSharp.text.Rectangle r_rec = r.GetPageSize(n);
                    pageHeight = r_rec.Height;
                }
                else
                {
                    iTextSharp.text.Rectangle r_rec = r.GetPageSize(1);
                    pageHeight = r_rec.Height;
                }
                r.Close();
            }
            catch (Exception ex)
            {
                Log.Write2Log("Unable to detect number of pages and dimentions of page of document " + szInFile + " with error : " + ex.Message);
                // On a read failure the signature goes to the first page, and pageHeight stays at
                // 842.
                szSigPage = "first";
                nPageOption = 1;
            }

            if (bConvert)
            {
                // Scales all four box values by pageHeight/841. Example: a page 595.0 high gives a
                // factor near 0.7075, so a yPos of 100 becomes about 70.75 before truncation to
                // int below.
                Double converter = pageHeight / 841.0;
                yPos *= converter;
                xPos *= converter;
                hBox *= converter;
                wBox *= converter;
            }

            string szReason = args[9];
            string szLocation = args[10];
            string szContact = args[11];
            string szImgFile = args[12];
            bool bImageOnly = args[13] == "1";
            // nRetries is the sleep in milliseconds between attempts, and nNumRetries is the
            // attempt count. With zero attempts, Sign is never called and the file is reported
            // unsigned with nRet still 0.
            int nRetries = Convert.ToInt32(args[14]);
            int nNumRetries = Convert.ToInt32(args[15]);

            PSSignerAPI api = null;

            // More than 18 arguments selects the HSM variant, taking the server mode from args[20]
            // as an integer cast to SERVER_MODE. Otherwise ACTIVE_STANDBY is used.
            if (args.Length > 18) // HSM
            {
                int serverMode = System.Convert.ToInt32(args[20]);
                api = new PSSignerAPI(szPrimURL, szSecURL, 5000, (SERVER_MODE)serverMode, true);
            }
            else
            {
                api = new PSSignerAPI(szPrimURL, szSecURL, 5000, SERVER_MODE.ACTIVE_STANDBY, true);
            }

            // Passed as a string to OpenSession and, parsed to 0, as an int to Sign.
            string NEW_SIGN = "0";

            APISignResult result = null;
            string token = null;
            try
            {
                APIStatusResult statusResult = api.Status();

                // A failed status check returns false before login, which lets Main retry with the
                // other URL order.
                if (statusResult.IsSuccess())
                {
                    Console.WriteLine("Service is UP , status: " + statusResult.status + ", Version: " + statusResult.version);
                    Log.Write2Log("ValroTo Service is UP , status: " + statusResult.status + ", Version: " + statusResult.version);
                }
                else
                {
                    nRet = statusResult.innercode;
                    szerrormsg = statusResult.innerErrorMessage;
                    Console.WriteLine("ValroTo Service failed for file " + szInFile + " with error : " + nRet.ToString() + " - " + szerrormsg);
                    Log.Write2Log("ValroTo Service failed for file " + szInFile + " with error : " + nRet.ToString() + " - " + szerrormsg);
                    return false;
                }
                
                FileInfo fi = new FileInfo(szInFile);

                SigFormat format = new SigFormat();
                format.Contact = szContact;
                format.Reason = szReason;
                format.sigpage = szSigPage;
                format.Location = szLocation;
                // The signature image is sent inline as Base64. A missing image file throws into
                // the generic catch below.
                byte[] bytess = File.ReadAllBytes(szImgFile);
                format.ImageBase64 = System.Convert.ToBase64String(bytess);
                format.ImageOnly = bImageOnly;
                // The casts truncate toward zero, so fractional values produced by the scaling
                // above are dropped.
                format.xCordinate = (int)xPos;
                format.yCordinate = (int)yPos;
                format.imageHeight = (int)hBox;
                format.imageWidth = (int)wBox;

                byte[] buffer = File.ReadAllBytes(szInFile);


                string API_ID_TMP = API_ID;
                string API_CODE_TMP = API_CODE;
                if (args.Length > 18) // HSM
                {
                    // An empty string keeps the constant default, so a caller can override just
                    // one of the ID and the code.
                    if (args[18].Length > 0)
                    {
                        API_ID_TMP = args[18];
                    }
                    if (args[19].Length > 0)
                    {
                        API_CODE_TMP = args[19];
                    }
                }

                APILoginResult loginResult = api.APILogin(API_ID_TMP, API_CODE_TMP);

                if (!loginResult.IsSuccess())
                {
                    nRet = loginResult.innercode;
                    szerrormsg = loginResult.innerErrorMessage;
                    Console.WriteLine("API Login Failure with error : " + nRet.ToString() + " - " + szerrormsg);
                    Log.Write2Log("ValroTo API Login Failure : " + nRet.ToString()+ " - " + szerrormsg);
                    return false;
                }
                else
                {
                    // token is declared outside the try so the finally block can use it; it stays
                    // null if login failed or threw.
                    token = loginResult.jwt_token;

                    APIOpenSessionResult openSession = api.OpenSession(token, szSessionContact, szSessionReason, NEW_SIGN);
                    if (!openSession.IsSuccess())
                    {
                        nRet = openSession.innercode;
                        szerrormsg = openSession.innerErrorMessage;
                        Console.WriteLine("OpenSession Failure with error : " + nRet.ToString() + " - " + szerrormsg);
                        Log.Write2Log("ValroTo OpenSession Failure with error : " + nRet.ToString() + " - " + szerrormsg);
                        return false;
                    }
                    else
                    {
                        // Re-reads the input file, replacing the image bytes held in bytess, so
                        // the document itself is what gets signed.
                        bytess = System.IO.File.ReadAllBytes(szInFile);

                        bool bSucceeded = false;

                        for (int i = 0; i < nNumRetries; i++)
                        {
                            if (args.Length > 18) // HSM
                            {
                                int operMode = System.Convert.ToInt32(args[21]);
                                // Takes the operation mode from args[21] for HSM-length argument
                                // lists and uses LOCAL_SIGN otherwise. The whole loginResult is
                                // passed rather than the token.
                                result = api.Sign(loginResult, szSessionContact, 0, szSessionReason, bytess, (OPERATION_MODE)operMode, null, Convert.ToInt32(NEW_SIGN), format, fi.Name);
                            }
                            else
                            {
                                result = api.Sign(loginResult, szSessionContact, 0, szSessionReason, bytess, OPERATION_MODE.LOCAL_SIGN, null, Convert.ToInt32(NEW_SIGN), format, fi.Name);
                            }
                            
                            if (result.IsSuccess())
                            {
                                // Overwrites the input PDF in place with the signed bytes.
                                File.WriteAllBytes(szInFile, result.GetFile());
                                Console.WriteLine("File signed and saved to: " + szInFile);
                                Log.Write2Log("File signed and saved to: " + szInFile);

                                bSucceeded = true;
                                nRet = 0;
 
                                break;
                            }
                            else
                            {
                                // Each failed attempt overwrites nRet and the message, so the
                                // final report shows the error from the last attempt.
                                nRet = result.innercode;
                                szerrormsg = result.innerErrorMessage;
                            }
                            // Sleeps after every failure, including the last one before the loop
                            // ends.
                            Thread.Sleep(nRetries);
                        }

                        if (!bSucceeded)
                        {
                            Console.WriteLine("Unable to sign file " + szInFile + " with error " + nRet.ToString() + " - " + szerrormsg);
                            Log.Write2Log("Unable to sign file " + szInFile + " with error " + nRet.ToString() + " - " + szerrormsg);
                            return false;
                        }
                    }
                }
 
                return true;

            }
            catch (APIException ex)
            {
                Console.WriteLine(Message(ex));
                Log.Write2Log("Unable to sing file " + szInFile + " With Error: " + Message(ex));
                // The exception's HResult becomes the exit code returned through Main.
                nRet = ex.HResult;
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown Error: " + ex.Message);
                Log.Write2Log("Unable to sign file " + szInFile + " With Unknown Error: " + ex.Message);
                nRet = ex.HResult;
                return false;
            }
            finally
            {
                // Runs on every exit from the try, so close and logout are attempted even after an
                // early failure. A logout error is only reported and does not change the return
                // value or nRet.
                api.CloseSession(token, szSessionContact);
                APILogoutResult logoutResult = api.Logout(token);
                if (!logoutResult.IsSuccess())
                {
                    Console.WriteLine("Logout Failure with error : " + logoutResult.innercode.ToString() + " - " + logoutResult.innerErrorMessage);
                    Log.Write2Log("Logout Failure with error : " + logoutResult.innercode.ToString() + " - " + logoutResult.innerErrorMessage);
                }
            }
        }


        /// <summary>
        /// Maps specific HResult codes to short texts, with several codes sharing one message. Any
        /// other code falls back to the exception's full ToString output.
        /// </summary>
        private static string Message(APIException ex)
        {
            switch (ex.HResult)
            {
                case 103:
                case 110:
                case 306:
                    return "Wrong Password";
                case 308:
                    return "Wrong User ID";
                case 20:
                    return "General Error";
                case 608:
                    return "Unable to connect to server";
                default:
                    return ex.ToString();
            }
        }
    }
}
