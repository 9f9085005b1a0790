/*
 * Wraps an iTextSharp image built from raw bytes; callers set the bytes first, then fetch the
 * image.
 */
using RenvaTec;

namespace BrineTro
{
    public class PDFImage : IImage
    {
        iTextSharp.text.Image m_image;
        public void SetImage(byte[] image)
        {
            m_image = iTextSharp.text.Image.GetInstance(image);
        }
        public iTextSharp.text.Image GetImage()
        {
            // Null until SetImage has run.
            return m_image;
        }
    }
}
