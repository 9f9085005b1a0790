// Example of 003_BrineTro and 006_RenvaTec: an image for a visible signature, set through RenvaTec.IImage.
// Usage: BrineTro.Example.exe <image file>
using System;
using System.IO;
using RenvaTec;

class Program
{
    static void Main(string[] args)
    {
        IImage image = new BrineTro.PDFImage();
        image.SetImage(File.ReadAllBytes(args[0]));
        var pdfImage = ((BrineTro.PDFImage)image).GetImage();
        Console.WriteLine($"{args[0]}: {pdfImage.Width} x {pdfImage.Height}");
    }
}
