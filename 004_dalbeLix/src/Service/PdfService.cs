/*
 * Signs a PDF given as Base64 with a certificate the caller supplies and returns the signed bytes
 * through the NEACSignLib PdfSignature type. The visible appearance comes from the caller's text,
 * page, rectangle and optional image. Whether an RFC 3161 timestamp is requested depends on a TSA
 * settings file in the user's application-data folder. Every failure, including a missing settings
 * file or bad Base64, is logged and ends in a null result rather than an exception.
 */
using log4net;
using NEACSignLib;
using NEACSignLib.Certificates;
using NEACSignLib.Pdf;
using Newtonsoft.Json;
using dalbeLix.Common;
using dalbeLix.Dto;
using dalbeLix.View;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;

namespace dalbeLix.Service
{
    public class PdfService
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Kí + tsa
        /// </summary>
        public byte[] SignPdf(string base64Pdf, string base64Images, int typeSignature, string _ckyGhiChuPdf, X509Certificate2 _x509Sign, int pages, int x, int y, int w, int h, string signatureField)
        {
            // Any exception from this point on, such as bad Base64, a missing TSA file or a
            // library error, is logged and turned into a null return.
            try
            {
                // Tao buoc ky
                Rectangle advancedPosition = new Rectangle(x, y, w, h);
                string _ckyGhiChu = string.Empty;
                int _ckbGhiChu = 0;
                int _ckyBold = 0;
                int _ckyItalic = 0;
                int _ckySize = 0;
                // The default font is times.ttf in a font folder beside the executable, so the
                // signature text needs that file to be present at run time.
                string fontFile = Path.GetDirectoryName(Application.ExecutablePath) + @"\font\times.ttf";
                PdfSignature _pdfSignature = new PdfSignature();

                _ckyGhiChu = _ckyGhiChuPdf;
                _ckbGhiChu = 1;


                if (_ckyBold == 1)
                {
                    fontFile = Path.GetDirectoryName(Application.ExecutablePath) + @"\font\arialbd.ttf";
                }
                if (_ckyItalic == 1)
                {
                    fontFile = Path.GetDirectoryName(Application.ExecutablePath) + @"\font\arialItalics.ttf";
                }
                if (_ckyBold == 1 && _ckyItalic == 1)
                {
                    fontFile = Path.GetDirectoryName(Application.ExecutablePath) + @"\font\timesbolditalic.ttf";
                }

                // Single() throws unless the TSA file holds exactly one SignTSA element. A missing
                // file or element also throws, and the catch below turns that into null.
                XElement fixedConfigXML = XDocument.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), nFolder.fTSA)).Descendants("SignTSA").Single();
                string urlTsa = string.Empty;

                // Nếu bằng 1, lấy url tsa từ client
                if (fixedConfigXML.Element("use").Value == "1")
                {
                    // Any value other than "1" in the use element leaves urlTsa empty, and the
                    // signature is then applied with no time-stamp server set.
                    urlTsa = fixedConfigXML.Element("url").Value;
                }

                byte[] pdf_out = Convert.FromBase64String(base64Pdf);
                _pdfSignature.LoadPdfDocument(pdf_out);

                // Set sign certificate
                _pdfSignature.DigitalSignatureCertificate = _x509Sign;
                // A null certificate from the caller is caught here, before any signing work
                // starts.
                if (_pdfSignature.DigitalSignatureCertificate == null)
                {
                    throw new Exception(nExceptions.InputCertificateNotFound);
                }

                // Set signature font file
                _pdfSignature.FontFile = fontFile;

                // Set signature text
                _pdfSignature.SignatureText = _ckyGhiChu;

                // Set signature page
                // 0: page before signing
                // 1: fist page
                // 2: second page
                _pdfSignature.SignaturePage = pages;
                if (_ckbGhiChu == 1 && _ckySize > 0)
                {
                    _pdfSignature.FontSize = _ckySize;
                    advancedPosition.Height = advancedPosition.Height + (_ckySize - 3);
                    advancedPosition.Width = advancedPosition.Width + (_ckySize - 5);
                }

                // Set signature appears on all pages
                _pdfSignature.SignatureAppearsOnAllPages = false;

                // Set advanced position
                _pdfSignature.SignatureAdvancedPosition = advancedPosition;

                // Set signature image type
                byte[] signature;
                // An image is attached only when one is given and typeSignature is not 2. With 0
                // the image is shown with text, with 1 the image alone, and with 3 the library's
                // UsingImageFromVGCA mode is used. Any other type value attaches the image but
                // leaves the library's default image type.
                if (!string.IsNullOrEmpty(base64Images) && typeSignature != 2)
                {
                    byte[] imageByte = Convert.FromBase64String(base64Images);

                    _pdfSignature.SignatureImage = imageByte;
                    if (typeSignature == 0)
                    {
                        _pdfSignature.SignatureImageType = SignatureImageType.ImageAndText;
                    }
                    if (typeSignature == 1)
                    {
                        _pdfSignature.SignatureImageType = SignatureImageType.ImageOnly;
                    }
                    if (typeSignature == 3)
                    {
                        _pdfSignature.SignatureImageType = SignatureImageType.UsingImageFromVGCA;
                    }
                }
                // Set hash algorithm
                _pdfSignature.HashAlgorithm = HashAlgorithm.SHA256;

                // Set pAdES-LTV level
                _pdfSignature.PadesLtvLevel = PadesLtvLevel.DoNotAddLTV;

                // Set signature standard
                _pdfSignature.SignatureStandard = PdfSignatureStandard.PAdES;

                // apply the signature

                signature = null;

                if (!string.IsNullOrEmpty(urlTsa)) {
                    _pdfSignature.TimeStamping.ServerUrl = new Uri(urlTsa);
                }
                // A non-blank signatureField signs into that named field. A null or
                // whitespace-only name lets the library place the signature at the page and
                // rectangle set above.
                if (signatureField != null && signatureField.Trim() != "")
                {
                    signature = _pdfSignature.ApplyDigitalSignature(signatureField);
                }
                else
                {
                    signature = _pdfSignature.ApplyDigitalSignature();
                }

                return signature;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Callers must treat null as failure; the cause is recorded only in the log.
                return null;
            }

        }
    }
}
