// Stand-in for Xfinium.Pdf (a commercial PDF library no registry serves): the form fields that 012's
// LocalPDFSigner3 calls, read from the PDF by iTextSharp.LGPLv2.Core.
using System.Collections;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using Xfinium.Pdf.Annotations;
using Xfinium.Pdf.DigitalSignatures;
using Xfinium.Pdf.Graphics;

namespace Xfinium.Pdf.Forms
{
    public class PdfFieldWidget
    {
        public PdfVisualRectangle VisualRectangle { get; set; } = new PdfVisualRectangle(0, 0, 0, 0);
        public PdfAnnotationAppearance NormalAppearance { get; set; }
    }

    public class PdfField
    {
        public PdfField(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// A text field's value; a signed signature field's signer (subject name); else null.
        /// </summary>
        public object Value { get; internal set; }

        public List<PdfFieldWidget> Widgets { get; } = new List<PdfFieldWidget> { new PdfFieldWidget() };

        /// <summary>
        /// The page (from 1) a new field was added to; 0 for a field read from the document.
        /// </summary>
        internal int PageNumber { get; set; }

        internal static PdfField Load(AcroFields acroFields, string name, List<PdfPage> pages)
        {
            if (acroFields.GetFieldType(name) != AcroFields.FIELD_TYPE_SIGNATURE)
                return new PdfField(name) { Value = acroFields.GetField(name) };
            var field = new PdfSignatureField(name);
            if (acroFields.GetSignatureNames().Contains(name))
                field.Value = acroFields.VerifySignature(name).SigningCertificate.SubjectDN.ToString();
            // page, llx, lly, urx, ury of the first widget; the visual rectangle counts from the page's top left
            float[] p = acroFields.GetFieldPositions(name);
            if (p != null && p.Length >= 5)
                field.Widgets[0].VisualRectangle = new PdfVisualRectangle(p[1], pages[(int)p[0] - 1].Height - p[4], p[3] - p[1], p[4] - p[2]);
            return field;
        }
    }

    public class PdfSignatureField : PdfField
    {
        public PdfSignatureField(string name) : base(name)
        {
        }

        public PdfCmsDigitalSignature Signature { get; set; }
    }

    /// <summary>
    /// The document's fields; a page's collection adds to them on that page.
    /// </summary>
    public class PdfFieldCollection : IEnumerable<PdfField>
    {
        private readonly List<PdfField> fields;
        private readonly int pageNumber;

        internal PdfFieldCollection(List<PdfField> fields, int pageNumber)
        {
            this.fields = fields;
            this.pageNumber = pageNumber;
        }

        public PdfField this[string name] => fields.Find(f => f.Name == name);

        public int Count => fields.Count;

        public void Add(PdfField field)
        {
            field.PageNumber = pageNumber;
            fields.Add(field);
        }

        public IEnumerator<PdfField> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
