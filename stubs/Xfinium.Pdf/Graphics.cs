// Stand-in for Xfinium.Pdf (a commercial PDF library no registry serves): the drawing members that 012's
// LocalPDFSigner3 calls. Coordinates count from the top left; an appearance's drawing is played into the
// signature's appearance layer by iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;
using Xfinium.Pdf.Graphics;

namespace Xfinium.Pdf.Graphics
{
    public class PdfVisualRectangle
    {
        public PdfVisualRectangle(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public class PdfImage
    {
        internal readonly iTextSharp.text.Image Image;

        public PdfImage(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            Image = iTextSharp.text.Image.GetInstance(buffer.ToArray());
        }
    }

    /// <summary>
    /// Colour, brush and font are made by the caller but nothing is drawn with them.
    /// </summary>
    public class PdfRgbColor
    {
        public static readonly PdfRgbColor Black = new PdfRgbColor();
    }

    public class PdfBrush
    {
        public PdfBrush(PdfRgbColor color)
        {
        }
    }

    public enum PdfStandardFontFace
    {
        Helvetica
    }

    public class PdfStandardFont
    {
        public PdfStandardFont(PdfStandardFontFace face, double size)
        {
        }
    }

    /// <summary>
    /// Keeps what is drawn on an appearance until the document is saved.
    /// </summary>
    public class PdfGraphics
    {
        private readonly List<Action<PdfContentByte, float>> drawing = new List<Action<PdfContentByte, float>>();

        /// <summary>
        /// Draws the image over the box from (x, y) to (x + width, y + height).
        /// </summary>
        public void DrawImage(PdfImage image, double x, double y, double width, double height)
        {
            drawing.Add((canvas, boxHeight) => canvas.AddImage(image.Image, (float)width, 0, 0, (float)height, (float)x, boxHeight - (float)(y + height)));
        }

        internal void DrawOn(PdfContentByte canvas, float boxHeight)
        {
            foreach (var draw in drawing)
                draw(canvas, boxHeight);
        }
    }
}

namespace Xfinium.Pdf.Annotations
{
    public class PdfAnnotationAppearance
    {
        public PdfAnnotationAppearance(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }
}
