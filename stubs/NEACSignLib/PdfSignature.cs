// Stand-in for NEACSignLib's PDF part (a commercial signing library, not served): a visible PAdES signature
// (CAdES-detached CMS, with an RFC 3161 timestamp when a TSA is set) made with iTextSharp.LGPLv2.Core.
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace NEACSignLib
{
    public enum HashAlgorithm { SHA256 }

    public enum PadesLtvLevel { DoNotAddLTV }

    public enum PdfSignatureStandard { PAdES }

    public class TimeStamping
    {
        public Uri ServerUrl { get; set; }
    }
}

namespace NEACSignLib.Pdf
{
    public enum SignatureImageType { ImageAndText, ImageOnly, UsingImageFromVGCA }

    public class PdfSignature
    {
        byte[] _document;

        public X509Certificate2 DigitalSignatureCertificate { get; set; }
        public string FontFile { get; set; }
        public float FontSize { get; set; }
        public string SignatureText { get; set; }
        // 0 (or a page past the end): the last page.
        public int SignaturePage { get; set; }
        public bool SignatureAppearsOnAllPages { get; set; }
        // In PDF units from the page's lower left corner.
        public Rectangle SignatureAdvancedPosition { get; set; }
        public byte[] SignatureImage { get; set; }
        public SignatureImageType SignatureImageType { get; set; }
        public HashAlgorithm HashAlgorithm { get; set; }
        public PadesLtvLevel PadesLtvLevel { get; set; }
        public PdfSignatureStandard SignatureStandard { get; set; }
        public TimeStamping TimeStamping { get; } = new TimeStamping();

        public void LoadPdfDocument(byte[] document)
        {
            _document = document;
        }

        public byte[] ApplyDigitalSignature()
        {
            return ApplyDigitalSignature(null);
        }

        // Signs the empty signature field of that name, or a new field (named so when a name is given).
        public byte[] ApplyDigitalSignature(string fieldName)
        {
            PdfReader reader = new PdfReader(_document);
            MemoryStream output = new MemoryStream();
            PdfStamper stamper = PdfStamper.CreateSignature(reader, output, '\0', null, true);
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
            if (fieldName != null && reader.AcroFields.GetBlankSignatureNames().Contains(fieldName))
                appearance.SetVisibleSignature(fieldName);
            else
            {
                Rectangle box = SignatureAdvancedPosition;
                int page = SignaturePage < 1 || SignaturePage > reader.NumberOfPages ? reader.NumberOfPages : SignaturePage;
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(box.Left, box.Top, box.Right, box.Bottom), page, fieldName);
            }
            appearance.Acro6Layers = true;
            appearance.Layer2Text = SignatureText;
            if (FontFile != null)
                appearance.Layer2Font = new iTextSharp.text.Font(BaseFont.CreateFont(FontFile, BaseFont.IDENTITY_H, BaseFont.EMBEDDED), FontSize);
            if (SignatureImage != null)
            {
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(SignatureImage);
                if (SignatureImageType == SignatureImageType.ImageAndText)
                {
                    appearance.SignatureGraphic = image;
                    appearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                }
                else
                {
                    // The image fills the box, under the text (UsingImageFromVGCA) or alone (ImageOnly).
                    appearance.Image = image;
                    if (SignatureImageType == SignatureImageType.ImageOnly)
                        appearance.Layer2Text = "";
                }
            }
            ITsaClient tsa = TimeStamping.ServerUrl == null ? null : new TsaClientBouncyCastle(TimeStamping.ServerUrl.ToString());
            MakeSignature.SignDetached(appearance, new X509Certificate2Signature(DigitalSignatureCertificate, HashAlgorithm.ToString().Insert(3, "-")),
                new[] { new Org.BouncyCastle.X509.X509Certificate(DigitalSignatureCertificate.RawData) }, null, null, tsa, 0,
                SignatureStandard == PdfSignatureStandard.PAdES ? CryptoStandard.Cades : CryptoStandard.Cms);
            return output.ToArray();
        }
    }
}
