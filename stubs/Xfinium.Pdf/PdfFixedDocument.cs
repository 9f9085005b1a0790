// Stand-in for Xfinium.Pdf (a commercial PDF library no registry serves): the document members that 012's
// LocalPDFSigner3 calls. The PDF is read and written by iTextSharp.LGPLv2.Core; fields added to pages are added
// to the PDF as empty signature fields, then the field given a signature is signed, each in an incremental update.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Xfinium.Pdf.Forms;

namespace Xfinium.Pdf
{
    public enum PdfVersion
    {
        Ver_1_7
    }

    /// <summary>
    /// What a load reads; only the form fields matter here (the document is kept whole for the update).
    /// </summary>
    public class PdfDocumentFeatures
    {
        public bool EnableDocumentFileAttachments { get; set; } = true;
        public bool EnableDocumentFormFields { get; set; } = true;
        public bool EnableDocumentJavaScriptFragments { get; set; } = true;
        public bool EnableDocumentNamedDestinations { get; set; } = true;
        public bool EnableDocumentOutline { get; set; } = true;
        public bool EnablePageAnnotations { get; set; } = true;
        public bool EnablePageGraphics { get; set; } = true;
    }

    public class PdfPage
    {
        internal readonly float Height;

        internal PdfPage(List<PdfField> fields, int number, float height)
        {
            Fields = new PdfFieldCollection(fields, number);
            Height = height;
        }

        public PdfFieldCollection Fields { get; }
    }

    public class PdfForm
    {
        internal PdfForm(List<PdfField> fields)
        {
            Fields = new PdfFieldCollection(fields, 0);
        }

        public PdfFieldCollection Fields { get; }
    }

    public class PdfFixedDocument
    {
        private readonly byte[] pdf;
        private readonly List<PdfField> fields = new List<PdfField>();

        public PdfFixedDocument(Stream stream) : this(stream, new PdfDocumentFeatures())
        {
        }

        /// <summary>
        /// Reads the whole stream, from its start.
        /// </summary>
        public PdfFixedDocument(Stream stream, PdfDocumentFeatures features)
        {
            var buffer = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(buffer);
            pdf = buffer.ToArray();
            Form = new PdfForm(fields);
            var reader = new PdfReader(pdf);
            for (int i = 1; i <= reader.NumberOfPages; i++)
                Pages.Add(new PdfPage(fields, i, reader.GetPageSize(i).Height));
            if (features.EnableDocumentFormFields)
                foreach (string name in reader.AcroFields.Fields.Keys)
                    fields.Add(PdfField.Load(reader.AcroFields, name, Pages));
            reader.Close();
        }

        public PdfForm Form { get; }
        public List<PdfPage> Pages { get; } = new List<PdfPage>();
        public PdfVersion PdfVersion { get; set; }

        /// <summary>
        /// Writes the document with its new fields and its signature over the stream's content.
        /// </summary>
        public void Save(Stream stream)
        {
            byte[] result = pdf;
            var added = fields.Where(f => f.PageNumber > 0).ToList();
            if (added.Count > 0)
            {
                var reader = new PdfReader(result);
                var output = new MemoryStream();
                var stamper = new PdfStamper(reader, output, '\0', true);
                foreach (var field in added)
                {
                    var r = field.Widgets[0].VisualRectangle;
                    float top = Pages[field.PageNumber - 1].Height - (float)r.Top;
                    stamper.AddSignature(field.Name, field.PageNumber, (float)r.Left, top - (float)r.Height, (float)(r.Left + r.Width), top);
                }
                stamper.Close();
                result = output.ToArray();
            }
            var signed = fields.OfType<PdfSignatureField>().FirstOrDefault(f => f.Signature != null);
            if (signed != null)
                result = signed.Signature.Sign(result, signed.Name, signed.Widgets[0].NormalAppearance);
            stream.Position = 0;
            stream.SetLength(0);
            stream.Write(result, 0, result.Length);
        }
    }
}
