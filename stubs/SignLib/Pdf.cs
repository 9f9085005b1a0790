// Stand-in for SignLib.Pdf, the PDF signer of the commercial SignLib library (it can't be had). Loading the PDF,
// its page count and page sizes are read with iTextSharp; the signature settings are kept; signing itself is
// licensed and refused, since no serial number is valid.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;

namespace SignLib.Pdf
{
    public enum SignatureImageType
    {
        ImageAndText,
        ImageOnly,
        ImageWithNoText,
        ImageAsBackground,
        Cover
    }

    public enum TextDirection
    {
        Normal,
        RightToLeft
    }

    public enum PdfSignatureStandard
    {
        Cades
    }

    public enum SignaturePosition
    {
        TopLeft
    }

    public enum PdfDocumentRestrictions
    {
        AllowPrinting
    }

    public enum PdfEncryptionAlgorithm
    {
        Aes128
    }

    public enum PdfEncryptionMethod
    {
        Standard
    }

    public class PdfEncryptionSettings
    {
        public PdfDocumentRestrictions DocumentRestrictions { get; set; }
        public PdfEncryptionAlgorithm EncryptionAlgorithm { get; set; }
        public PdfEncryptionMethod EncryptionMethod { get; set; }
        public string OwnerPassword { get; set; }
    }

    public class PdfDocumentProperties
    {
        private readonly PdfReader reader;

        internal PdfDocumentProperties(PdfReader reader)
        {
            this.reader = reader;
        }

        public int NumberOfPages
        {
            get { return reader.NumberOfPages; }
        }

        /// <summary>
        /// Width (X) and height (Y) of a page in points, as the page is shown (its rotation applied).
        /// </summary>
        public Point DocumentPageSize(int page)
        {
            if (page < 1 || page > reader.NumberOfPages)
                throw new ArgumentOutOfRangeException("page", "The document has no page " + page + ".");
            iTextSharp.text.Rectangle size = reader.GetPageSizeWithRotation(page);
            return Point.Round(new PointF(size.Width, size.Height));
        }
    }

    public class PdfSignature
    {
        private readonly string serialNumber;
        private byte[] signatureImage;

        public PdfSignature(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public PdfDocumentProperties DocumentProperties { get; private set; }
        public X509Certificate2 DigitalSignatureCertificate { get; set; }
        public HashAlgorithm HashAlgorithm { get; set; } = HashAlgorithm.SHA256;
        public PdfSignatureStandard SignatureStandard { get; set; }
        public bool VisibleSignature { get; set; }
        public bool SignatureAppearsOnAllPages { get; set; }
        public int SignaturePage { get; set; } = 1;
        public SignaturePosition SignaturePosition { get; set; }
        public Rectangle SignatureAdvancedPosition { get; set; }
        public string SigningReason { get; set; }
        public string SigningLocation { get; set; }
        public string SignatureText { get; set; }
        public TextDirection TextDirection { get; set; }
        public SignatureImageType SignatureImageType { get; set; }
        public bool AppendSignature { get; set; } = true;
        public PdfEncryptionSettings Encryption { get; } = new PdfEncryptionSettings();

        /// <summary>
        /// The image must be one iTextSharp reads (its error names the bytes otherwise).
        /// </summary>
        public byte[] SignatureImage
        {
            get { return signatureImage; }
            set
            {
                // This stub only checks that iTextSharp can read the bytes and then keeps them,
                // since nothing here draws a signature.
                iTextSharp.text.Image.GetInstance(value);
                signatureImage = value;
            }
        }

        public void LoadPdfDocument(string fileName)
        {
            Load(File.ReadAllBytes(fileName));
        }

        public void LoadPdfDocument(Uri address)
        {
            using (WebClient client = new WebClient())
            {
                Load(client.DownloadData(address));
            }
        }

        private void Load(byte[] document)
        {
            DocumentProperties = new PdfDocumentProperties(new PdfReader(document));
        }

        public byte[] ApplyDigitalSignature()
        {
            if (DocumentProperties == null)
                throw new InvalidOperationException("No PDF document is loaded.");
            if (DigitalSignatureCertificate == null)
                throw new InvalidOperationException("The digital signature certificate is not set.");
            // After the two checks above, this throws for every serial number, unlike the library,
            // which returns the signed PDF's bytes, so none of the settings above are ever used.
            throw SerialNumber.NotValid(serialNumber);
        }
    }
}
