/*
 * Serves the local HTTP endpoints that list the current user's certificates, sign caller-supplied
 * SHA-256 digests with RSA, sign PDF, Office and XML documents, and open a file picker on the
 * desktop. Each signing action finds its certificate the same way: it searches by serial number in
 * the CurrentUser My store and keeps the first match that holds a private key. It then hands the
 * document to PdfService, OfficeSignature or XmlService. Documents travel as base64 in dataFile,
 * but a non-empty filePath makes the action read the file from local disk instead. The signing
 * actions catch every exception and report the outcome in the body's status field (200, 301, 404
 * or 500) rather than as an HTTP error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using dalbeLix.Common;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using dalbeLix.Service;
using System.Reflection;
using System.Xml.Serialization;
using dalbeLix.Certificates;
using System.Text;
using log4net;
using NEACSignLib.Certificates;
using System.Windows.Forms;
using System.Threading;
using NEACSignLib.Office;
using System.Globalization;
using System.Web.Http.Cors;
using MetroFramework.Forms;
using dalbeLix.Forms;

namespace dalbeLix.Controller
{
    [nCors]
    public class HubClientController : ApiController
    {
        /// <summary>
        /// One log4net logger for the controller type, shared by every request because it is
        /// static.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //Lưu ý x509 type lấy giá trị bất kỳ để bên máy ngân hàng ko auto parse kiểu dữ liệu thành DateTime kiểu [1/13/2024 11:21:47 AM] nên bị lỗi lúc parse validTo đổi sang string
        //phương thức lấy danh sách chứng thư số trên máy
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public GetCertResponse GetCert()
        {
            // Builds one DataCertResponse per certificate that LoadCertificate returns, holding
            // the serial as uppercase hex, the subject and issuer DNs, the ExportToPem text and
            // both validity bounds as strings.
            _logger.Info("START GetCert");
            // Passed to LoadCertificate and copied unchanged into every entry, so each returned
            // entry has valid set to false.
            bool valid = false;
            List<X509Certificate2> allCertificate = new List<X509Certificate2>();
            List<DataCertResponse> lisDataCert = new List<DataCertResponse>();
            GetCertResponse reponse = new GetCertResponse();

            allCertificate = NEACSignLib.Certificates.DigitalCertificate.LoadCertificate(valid);

            // With no certificates, the response goes back as constructed: status 0, with message
            // and data null.
            if (allCertificate.Count > 0)
            {
                foreach (var cert in allCertificate)
                {
                    // Parses SerialNumber two hex digits at a time into bytes, then prints them
                    // back with BitConverter and drops the dashes, which yields uppercase hex:
                    // "0a1B" becomes bytes 0x0A and 0x1B, then "0A-1B", then "0A1B". Integer
                    // division means an odd-length string loses its last digit.
                    var serinumber = BitConverter.ToString(Enumerable.Range(0, cert.SerialNumber.Length / 2).Select(i => Convert.ToByte(cert.SerialNumber.Substring(i * 2, 2), 16)).ToArray()).Replace("-", "");
                    var subjectDN = cert.Subject;
                    var issuedDN = cert.Issuer;
                    // NotBefore and NotAfter are local times, written here with a fixed
                    // year-month-day, 24-hour pattern.
                    var validFrom = cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
                    var validTo = cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
                    CertificateVerify certificateVerify = new CertificateVerify();
                    var pemCert = certificateVerify.ExportToPem(cert);

                    DataCertResponse data = new DataCertResponse();
                    data.valid = valid;
                    data.subjectDN = subjectDN;
                    data.issuedDN = issuedDN;
                    data.serinumber = serinumber;
                    data.pemCert = pemCert;
                    data.validTo = validTo;
                    data.validFrom = validFrom;
                    lisDataCert.Add(data);
                }

                reponse.status = 200;
                reponse.message = "SUCCESS";

                reponse.data = lisDataCert;
            }

            _logger.Info("END GetCert SUCCESS");
            return reponse;
        }

        //phương thức ký hash bằng private key của chứng thư số
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public SignHashResponse SignHash([FromBody] SignHashRequest signHashRequest)
        {
            // Signs each base64 digest in signHashRequest.hash with the RSA key of the certificate
            // whose serial matches serinumber. It returns the signatures in input order, with Ma
            // and DLieuHash echoed beside each one.
            _logger.Info("START SignHash");
            SignHashResponse reponse = new SignHashResponse();
            try
            {
                X509Certificate2 select_certificate = null;
                bool foundSerinumber = false;
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    // Find with validOnly set to true keeps only certificates that pass chain
                    // validation, so an expired or untrusted certificate with the right serial is
                    // reported as not found.
                    X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindBySerialNumber, signHashRequest.serinumber, true);
                    foreach (X509Certificate2 cert in collection)
                    {
                        //kiểm tra xem có private key ko bất đối xứng
                        if (cert.HasPrivateKey)
                        {
                            foundSerinumber = true;
                            select_certificate = cert;
                            break;
                        }
                    }
                }
                // Reports status 404 with the requested serial in the message; no signing is
                // attempted.
                if (!foundSerinumber)
                {
                    _logger.Error(("Không tìm thấy CTS có serinumber " + signHashRequest.serinumber));
                    reponse.message = ("Không tìm thấy CTS có serinumber " + signHashRequest.serinumber);
                    reponse.status = 404;
                    reponse.data = null;
                    return reponse;
                }
                else
                {
                    List<HashInfo> listObj = new List<HashInfo>();
                    // One key serves every hash in the request, and the using block disposes it
                    // when the loop ends or throws.
                    using (System.Security.Cryptography.RSA rsa = select_certificate.GetRSAPrivateKey())
                    {
                        foreach (HashInfo item in signHashRequest.hash)
                        {
                            HashInfo hashInfo = new HashInfo();
                            // DLieuHash must be base64. A malformed value throws FormatException,
                            // and the whole request ends in the catch with status 500, discarding
                            // any signatures already made.
                            byte[] bytesToSign = Convert.FromBase64String(item.DLieuHash);
                            // The decoded bytes are not hashed again: they are signed as an
                            // already computed SHA-256 digest with PKCS#1 v1.5 padding.
                            byte[] signatureBytes = rsa.SignHash(bytesToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                            hashInfo.DLieuHash = item.DLieuHash;
                            hashInfo.Ma = item.Ma;
                            hashInfo.CKy = Convert.ToBase64String(signatureBytes);
                            listObj.Add(hashInfo);
                        }
                        reponse.message = "SUCCESS";
                        reponse.status = 200;
                        reponse.data = listObj;
                        _logger.Info("END SignHash START " + signHashRequest.serinumber);
                        return reponse;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a null hash list or malformed base64, becomes status 500
                // with the exception message returned to the caller.
                _logger.Error("SignHash", e);
                reponse.message = e.Message.ToString();
                reponse.status = 500;
                reponse.data = null;
                return reponse;
            }
        }

        //hàm ký pdf 
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public SignPdfResponse signpdf([FromBody] SignPdfRequest signPdfRequest)
        {
            // Signs the PDF once per entry in sig, each pass applying one signature to the output
            // of the previous pass, and returns the final bytes as base64.
            _logger.Info("START signpdf");
            try
            {
                byte[] result = null;
                X509Certificate2 select_certificate = null;

                // Uses the same lookup as SignHash: valid certificates only, and the first match
                // with a private key wins.
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindBySerialNumber, signPdfRequest.serinumber, true);
                    foreach (X509Certificate2 cert in collection)
                    {
                        //kiểm tra xem có private key ko bất đối xứng
                        if (cert.HasPrivateKey)
                        {
                            select_certificate = cert;
                            break;
                        }
                    }
                }

                // Here a missing certificate is reported with status 301, whereas SignHash uses
                // 404.
                if (select_certificate == null)
                {
                    _logger.Error("Không tìm thấy chứng thư số với serinumber:" + signPdfRequest.serinumber);
                    return new SignPdfResponse
                    {
                        status = 301,
                        message = "Không tìm thấy chứng thư số với serinumber:" + signPdfRequest.serinumber,
                    };
                }

                // A non-empty filePath wins over any dataFile sent in the body; the file is read
                // from local disk and turned into base64, so the rest of the method handles a
                // single form.
                if (signPdfRequest.filePath != null && signPdfRequest.filePath != "")
                {
                    string base64 = Convert.ToBase64String(File.ReadAllBytes(signPdfRequest.filePath));
                    signPdfRequest.dataFile = base64;
                }

                for (int i = 0; i < signPdfRequest.sig.Count; i++)
                {
                    // Type 5 is rewritten into a type 2 signature with a fixed 200 by 100 box at x
                    // 0, y 0 and a text naming the signer and today's date. Other types keep the
                    // caller's position, size, image and info.
                    if (signPdfRequest.sig[i].type == 5)
                    {
                        signPdfRequest.sig[i].h = 100;
                        signPdfRequest.sig[i].w = 200;
                        signPdfRequest.sig[i].y = 0;
                        signPdfRequest.sig[i].x = 0;
                        signPdfRequest.sig[i].type = 2;
                        string subjectDN = select_certificate.Subject;
                        string commonName = null;
                        // Splits the subject on commas and takes the first trimmed part that
                        // starts with CN=, so "CN=Signer, O=Org, C=VN" gives "Signer". With no CN
                        // part, commonName stays null and the concatenation leaves the name blank.
                        string[] components = subjectDN.Split(',');
                        foreach (string component in components)
                        {
                            if (component.Trim().StartsWith("CN="))
                            {
                                commonName = component.Trim().Substring(3);
                                break;
                            }
                        }
                        // Uses the day, month and year of the local clock; in a custom format the
                        // slash is the current culture's date separator.
                        string day = DateTime.Now.ToString("dd/MM/yyyy");
                        signPdfRequest.sig[i].info = "Người ký:" + commonName + "\n Ngày ký:" + day;
                    }

                    var pdfService = new PdfService();
                    result = pdfService.SignPdf(signPdfRequest.dataFile, signPdfRequest.sig[i].image, signPdfRequest.sig[i].type, signPdfRequest.sig[i].info, select_certificate, signPdfRequest.sig[i].page, signPdfRequest.sig[i].x, signPdfRequest.sig[i].y, signPdfRequest.sig[i].w, signPdfRequest.sig[i].h, signPdfRequest.sig[i].sigField);
                    // Feeding the result back into dataFile makes each later pass sign the output
                    // of the earlier one, so the order of sig is the order in which signatures are
                    // applied.
                    signPdfRequest.dataFile = Convert.ToBase64String(result);

                }
                _logger.Info("END signpdf:" + signPdfRequest.serinumber);
                // result holds the last pass's output. An empty sig list leaves it null,
                // Convert.ToBase64String(null) then throws ArgumentNullException, and the catch
                // turns that into status 500.
                return new SignPdfResponse
                {
                    status = 200,
                    message = "Ký pdf thành công",
                    data = Convert.ToBase64String(result),
                };
            }
            catch (Exception ex)
            {
                // Other errors, such as an unreadable filePath or a null sig list, return status
                // 500 with the exception text appended.
                _logger.Error("signpdf", ex);
                return new SignPdfResponse
                {
                    status = 500,
                    message = "Lỗi không xác định:" + ex.Message.ToString(),
                };
            }

        }

        //hàm ký các file office - đuôi:(.docx, .xlsx, .pptx)
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public SignPdfResponse signooxml([FromBody] SignOfficeRequest signOfficeRequest)
        {
            // Signs an Office document with the matched certificate through OfficeSignature in a
            // single pass, and returns the output as base64 in the same response type the PDF
            // action uses.
            _logger.Info("START signooxml");
            try
            {
                X509Certificate2 select_certificate = null;

                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindBySerialNumber, signOfficeRequest.serinumber, true);
                    foreach (X509Certificate2 cert in collection)
                    {
                        //kiểm tra xem có private key ko bất đối xứng
                        if (cert.HasPrivateKey)
                        {
                            select_certificate = cert;
                            break;
                        }
                    }
                }

                // Returns status 301 when no valid certificate with a private key matches the
                // serial.
                if (select_certificate == null)
                {
                    _logger.Error("Không tìm thấy chứng thư số với serinumber:" + signOfficeRequest.serinumber);
                    return new SignPdfResponse
                    {
                        status = 301,
                        message = "Không tìm thấy chứng thư số với serinumber:" + signOfficeRequest.serinumber,
                    };
                }
                OfficeSignature officeSignature = new OfficeSignature();
                officeSignature.DigitalSignatureCertificate = select_certificate;
                // As in signpdf, a non-empty filePath replaces dataFile with the file's contents.
                if (signOfficeRequest.filePath != null && signOfficeRequest.filePath != "")
                {
                    string base64 = Convert.ToBase64String(File.ReadAllBytes(signOfficeRequest.filePath));
                    signOfficeRequest.dataFile = base64;
                }
                // dataFile must hold base64 by this point; null or malformed text throws and ends
                // in the catch with status 500.
                var result = officeSignature.ApplyDigitalSignature(Convert.FromBase64String(signOfficeRequest.dataFile));
                
                _logger.Info("END signooxml SUCCESS:" + signOfficeRequest.serinumber);
                return new SignPdfResponse
                {
                    status = 200,
                    message = "Ký office thành công",
                    data = Convert.ToBase64String(result),
                };
            }
            catch (Exception ex)
            {
                _logger.Error("signooxml", ex);
                return new SignPdfResponse
                {
                    status = 500,
                    message = "Lỗi không xác định:" + ex.Message.ToString(),
                };
            }

            
        }



        //hàm ký xml theo định dạng của bộ tài chính
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public SignPdfResponse signxml([FromBody] SignXmlRequest signXmlRequest)
        {
            try
            {
                // Signs an XML document through XmlService.SignXmlTT78, taking the placement from
                // cks and the first dataBV entry, and returns that call's result as data.
                _logger.Info("START signxml");
                string nodeSignature = String.Empty;
                string tagSigner = String.Empty;
                string errorMessage = String.Empty;
                X509Certificate2 certificate = null;

                // When nKey.isUserP12 is true, nKey.certP12 is used directly and serinumber plays
                // no part in choosing the certificate.
                if (nKey.isUserP12 == true)
                {
                    certificate = nKey.certP12;
                }
                else
                {
                    using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindBySerialNumber, signXmlRequest.serinumber, true);
                        foreach (X509Certificate2 cert in collection)
                        {
                            //kiểm tra xem có private key ko bất đối xứng
                            if (cert.HasPrivateKey)
                            {
                                certificate = cert;
                                break;
                            }
                        }
                    }
                }

                // Covers both certificate sources: an empty store match or a null nKey.certP12
                // both end with status 301.
                if (certificate == null)
                {
                    _logger.Error("Không tìm thấy chứng thư số với serinumber:" + signXmlRequest.serinumber);
                    return new SignPdfResponse
                    {
                        status = 301,
                        message = "Không tìm thấy chứng thư số với serinumber:" + signXmlRequest.serinumber,
                    };
                }

                DateTime SigningTime = DateTime.Now;
                // cks must hold two parts separated by '/': "A/B" gives nodeSignature "A" and
                // tagSigner "B". Parts after the second are ignored, and a value without '/'
                // throws IndexOutOfRangeException, which is caught as status 500.
                var datacks = signXmlRequest.cks.Split('/');
                nodeSignature = datacks[0];
                tagSigner = datacks[1];
                // Formats the same instant as SigningTime with InvariantCulture and a literal T,
                // so the text does not depend on the machine's culture; it carries no time zone
                // offset.
                var signingTimeText = SigningTime.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                var xmlService = new XmlService();

                if (signXmlRequest.filePath != null && signXmlRequest.filePath != "")
                {
                    // The file is read as text and re-encoded as UTF-8 before base64, so a file
                    // path and a dataFile both reach XmlService in the same base64 form.
                    string input = File.ReadAllText(signXmlRequest.filePath);
                    string base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
                    signXmlRequest.dataFile = base64;
                }
                // Only dataBV[0] is passed, so an empty dataBV throws and ends as status 500.
                var result = xmlService.SignXmlTT78(signXmlRequest.dataFile, signXmlRequest.dataBV[0], nodeSignature, tagSigner, ref errorMessage, SigningTime, signingTimeText, String.Empty, certificate, false);
                // A null result signals failure, with the reason written into errorMessage through
                // the ref argument.
                if (result == null)
                {
                    _logger.Error("signxml: " + errorMessage);
                    return new SignPdfResponse
                    {
                        status = 500,
                        message = errorMessage,
                    };
                }
                _logger.Info("END signxml SUCCESS: " + signXmlRequest.serinumber);
                return new SignPdfResponse
                {
                    status = 200,
                    message = "Ký xml thành công",
                    data = result
                };
            }
            catch (Exception ex)
            {
                _logger.Error("signxml", ex);
                return new SignPdfResponse
                {
                    status = 500,
                    message = "Lỗi không xác định:" + ex.Message.ToString(),
                };
            }
        }

        // hàm lấy file trên máy 
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public SignPdfResponse getFileLocal()
        {
            // Opens a file picker on the machine running the service and returns the chosen path
            // rather than the file's contents; signing actions read such a path when it arrives as
            // filePath.
            string selectedFilePath = null;

            // The lambda writes selectedFilePath on the dialog thread, and the Join below makes
            // the value visible here before it is read.
            Thread thread = new Thread(() =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    selectedFilePath = openFileDialog.FileName;
                }
            });

            // OpenFileDialog needs a single-threaded apartment, which thread-pool request threads
            // do not have, so the dialog runs on its own STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks the request until the user closes the dialog; the HTTP call has no timeout of
            // its own here and waits as long as the dialog stays open.
            thread.Join();

            // Cancelling or closing the dialog leaves the path null, which produces status 404.
            if (!string.IsNullOrEmpty(selectedFilePath))
            {
                SignPdfResponse reponse = new SignPdfResponse();
                reponse.status = 200;
                reponse.message = "Chọn file thành công";

                reponse.data = selectedFilePath;
                _logger.Info("END Chọn file thành công: ");

                return reponse;
            }
            else
            {
                return new SignPdfResponse
                {
                    status = 404,
                    message = "Không có file được chọn",
                };
            }
        }
    }
}
