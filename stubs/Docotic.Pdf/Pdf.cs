// Stand-in for BitMiracle.Docotic.Pdf, the commercial PDF library whose page renderer the /dumpdf mode of
// 010_GtkMimeTor uses (it can't be had). Its licence manager refuses every key. Behind that check, a plain
// renderer: the pages of a document (read with iTextSharp) are saved as blank PNG images of the page's size
// at the asked resolution, filled with the background colour.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using iTextSharp.text.pdf;

namespace BitMiracle.Docotic.Pdf
{
    public static class LicenseManager
    {
        /// <summary>
        /// No licence key is valid: every one is refused.
        /// </summary>
        public static void AddLicenseData(string licenseData)
        {
            throw new InvalidOperationException("The license key is not valid.");
        }
    }

    public class PdfRgbColor
    {
        internal readonly Color Color;

        public PdfRgbColor(int red, int green, int blue)
        {
            Color = Color.FromArgb(red, green, blue);
        }
    }

    public class PdfDrawOptions
    {
        public PdfRgbColor BackgroundColor { get; set; } = new PdfRgbColor(255, 255, 255);
        public double HorizontalResolution { get; set; } = 72;
        public double VerticalResolution { get; set; } = 72;

        public static PdfDrawOptions Create()
        {
            return new PdfDrawOptions();
        }
    }

    public class PdfDocument
    {
        public PdfDocument(string fileName)
        {
            PdfReader reader = new PdfReader(fileName);
            Pages = new List<PdfPage>();
            for (int i = 1; i <= reader.NumberOfPages; i++)
                Pages.Add(new PdfPage(reader.GetPageSizeWithRotation(i)));
        }

        public List<PdfPage> Pages { get; private set; }
    }

    public class PdfPage
    {
        private readonly iTextSharp.text.Rectangle size;

        internal PdfPage(iTextSharp.text.Rectangle size)
        {
            this.size = size;
        }

        /// <summary>
        /// Writes the page as a PNG image, size in points times resolution / 72.
        /// </summary>
        public void Save(string fileName, PdfDrawOptions options)
        {
            int width = (int)Math.Round(size.Width * options.HorizontalResolution / 72);
            int height = (int)Math.Round(size.Height * options.VerticalResolution / 72);
            using (Bitmap page = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(page))
                    graphics.Clear(options.BackgroundColor.Color);
                page.Save(fileName, ImageFormat.Png);
            }
        }
    }
}
