/*
 * Wraps the PDF signing library to add a SHA-256 CAdES signature with a stamp image. It signs
 * either one PDF, from a local path or an http/https URL, returned as bytes, or every PDF in a
 * folder, written to a "Firmados" subfolder. Both signing methods configure the signer the same
 * way. The signature box is placed from a top-based position converted against the first page's
 * height, and the stamp comes from a URL or an embedded resource. SavePDF and PdfPostAsync then
 * store or upload the signed bytes.
 */
using System;
using System.IO;
using SignLib.Pdf;
using SignLib.Certificates;
using System.Drawing;
using System.Net.Http;
using SignLib;
using System.Threading.Tasks;
using System.Web;
using System.Net.Http.Headers; 
using System.Security.Cryptography.X509Certificates;

class LxSigner
{   
    string keySerie = "YOUR_SIGNLIB_SERIAL_KEY";
    /// <summary>
    /// numPage 0 puts the signature on every page; any other value puts it on that page only.
    /// Errors from ApplyDigitalSignature are shown in a message box and give null. Errors before
    /// it, such as loading the document or the stamp, propagate.
    /// </summary>
    public Byte[] SignPDF(string sourcePdf,X509Certificate2 certificate, bool visible, int xPos, int yPos, int numPage, string stamp, string motiv, string cargo)
    {
        PdfSignature pdfSign = new PdfSignature(keySerie);
        if(IsUrl(sourcePdf)){
           pdfSign.LoadPdfDocument(new Uri(sourcePdf));
        }else{
           pdfSign.LoadPdfDocument(sourcePdf);
        }
        pdfSign.DigitalSignatureCertificate = certificate;
        pdfSign.SigningReason = "Documento firmado con MimeTor";
        pdfSign.SigningLocation = "Puno, PE";
                                              
        pdfSign.SignaturePosition = SignaturePosition.TopLeft;
        pdfSign.VisibleSignature = visible;
                
        if (numPage == 0)
        {
            pdfSign.SignatureAppearsOnAllPages = true;
        }else{
            pdfSign.SignaturePage = numPage;
        }
            
        pdfSign.HashAlgorithm = HashAlgorithm.SHA256;
        pdfSign.SignatureStandard = PdfSignatureStandard.Cades;
        
        // Only page 1's size is read; its Y turns the top-based yPos into the rectangle's
        // bottom-based coordinate. With height 842 and yPos 100, an ordinary motive gives a 168 by
        // 35 box at y = 842 - 100 - 30 = 712. "Doy V.B." gives a 65 by 70 box, shifted 10 to the
        // right, at y = 672.
        Point pdfSize = pdfSign.DocumentProperties.DocumentPageSize(1);  
        
        if(motiv == "Doy V.B."){
            pdfSign.SignatureAdvancedPosition = new Rectangle(xPos + 10, pdfSize.Y - yPos - 70, 65, 70);
        }else{
            pdfSign.SignatureAdvancedPosition = new Rectangle(xPos, pdfSize.Y - yPos - 30, 168, 35);
        }

        using var httpClient = new HttpClient();
        // A URL stamp is downloaded synchronously. Any other value is taken as an embedded
        // resource name, and Res2Byte throws if it is missing.
        if(IsUrl(stamp)){
            pdfSign.SignatureImage = httpClient.GetByteArrayAsync(stamp).GetAwaiter().GetResult();  
        }else{
            pdfSign.SignatureImage = AppUtils.Res2Byte(stamp);  
        }   
     
        pdfSign.SignatureImageType = SignatureImageType.ImageOnly;
        pdfSign.SignatureText =
             "Firmado digitalmente por:" + Environment.NewLine +
             pdfSign.DigitalSignatureCertificate.GetNameInfo(X509NameType.SimpleName, false) + Environment.NewLine +
             (cargo == "" ? "" : "Cargo: " + cargo + Environment.NewLine) +
             "Motivo: " + motiv + Environment.NewLine +
             "Fecha: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine +
             "Firmado con MimeTor";

        try
        {
            return pdfSign.ApplyDigitalSignature();
        }
        catch (Exception ex)
        {          
            AppUtils.MsgBox("Error firmando : "+ex.Message, "LxSigner");
            return null;
        }
    }

    /// <summary>
    /// Signs only the *.pdf files directly in sourcePath with one shared signer. The signature
    /// text, including its date, is therefore built once and is the same for every file. Each
    /// output keeps its name with "[FU]" before the extension. Exceptions are not caught, so one
    /// failing file stops the rest.
    /// </summary>
    public void SignPDFBatch(string sourcePath,X509Certificate2 certificate,bool visible, int xPos, int yPos, int numPage, string stamp, string motiv, string cargo)
    {
        PdfSignature pdfSign = new PdfSignature(keySerie);
        
        pdfSign.DigitalSignatureCertificate = certificate;
        pdfSign.SigningReason = "Documento firmado con MimeTor";
        pdfSign.SigningLocation = "Puno, PE";
                                              
        pdfSign.SignaturePosition = SignaturePosition.TopLeft;
        pdfSign.VisibleSignature = visible;
                
        if (numPage == 0)
        {
            pdfSign.SignatureAppearsOnAllPages = true;
        }else{
            pdfSign.SignaturePage = numPage;
        }

        DirectoryInfo directory = new DirectoryInfo( sourcePath );  
        FileInfo[] files = directory.GetFiles( "*.pdf" );   
                
        pdfSign.HashAlgorithm = HashAlgorithm.SHA256;
        pdfSign.SignatureStandard = PdfSignatureStandard.Cades;
        
        using var httpClient = new HttpClient();
        if(IsUrl(stamp)){
            pdfSign.SignatureImage = httpClient.GetByteArrayAsync(stamp).GetAwaiter().GetResult();  
        }else{
            pdfSign.SignatureImage = AppUtils.Res2Byte(stamp);  
        }   
        
        pdfSign.SignatureImageType = SignatureImageType.ImageOnly;
        pdfSign.SignatureText =
             "Firmado digitalmente por:" + Environment.NewLine +
             pdfSign.DigitalSignatureCertificate.GetNameInfo(X509NameType.SimpleName, false) + Environment.NewLine +
             (cargo == "" ? "" : "Cargo: " + cargo + Environment.NewLine) +
             "Motivo: " + motiv + Environment.NewLine +
             "Fecha: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine +
             "Firmado con MimeTor";

        string dirOut = Path.Combine(sourcePath, "Firmados");
        Directory.CreateDirectory(dirOut);

        foreach (FileInfo file in files)  
        {
            // Resets the attributes, for example clearing read-only, before the document is
            // loaded.
            file.Attributes = FileAttributes.Normal;
            pdfSign.LoadPdfDocument(Path.Combine(sourcePath, file.Name));
            // The box is recomputed for each file because each document's first page can differ in
            // height.
            Point pdfSize = pdfSign.DocumentProperties.DocumentPageSize(1);
            if(motiv == "Doy V.B."){
                pdfSign.SignatureAdvancedPosition = new Rectangle(xPos + 10, pdfSize.Y - yPos - 70, 65, 70);
            }else{
                pdfSign.SignatureAdvancedPosition = new Rectangle(xPos, pdfSize.Y - yPos - 30, 168, 35);
            }

            string nameWithoutExtension = Path.GetFileNameWithoutExtension(file.Name);
            string extension = Path.GetExtension(file.Name);
            string newFileName = nameWithoutExtension + "[FU]" + extension;
            
            File.WriteAllBytes( Path.Combine(dirOut, newFileName) , pdfSign.ApplyDigitalSignature() );
        }
    }

    /// <summary>
    /// True only for absolute http or https URIs; file paths, other schemes and blank text give
    /// false.
    /// </summary>
    bool  IsUrl(string pathOrUrl)
    {
    if (string.IsNullOrWhiteSpace(pathOrUrl))
        return false;

    return Uri.TryCreate(pathOrUrl, UriKind.Absolute, out Uri? uri)
                 && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
    /// <summary>
    /// Writes beside destPdf with "[FU]" inserted before the extension and returns that path, so
    /// "/tmp/acta.pdf" becomes "/tmp/acta[FU].pdf". A file of that name is overwritten.
    /// </summary>
    public string SavePDF(string destPdf, byte[] buffData, bool IsCopy)
    {    
        if (buffData == null || buffData.Length == 0)
            throw new ArgumentException("El arreglo de bytes está vacío.");
        string directory = Path.GetDirectoryName(destPdf);
        if(directory == null )
           directory = "";
        string baseName = Path.GetFileNameWithoutExtension(destPdf);
        string extension = Path.GetExtension(destPdf);
        string newFileName = baseName + "[FU]"+extension;        
        string newPath = Path.Combine(directory, newFileName);

        File.WriteAllBytes(newPath, buffData);
        return(newPath);
    }

    /// <summary>
    /// Writes the bytes to tmpName in the temp folder, then posts that file to url as the multipart
    /// field "file". The response is returned without checking its status.
    /// </summary>
    public static async Task<HttpResponseMessage> PdfPostAsync(byte[] datos, string tmpName, string url)
    {
        string tempPath = Path.Combine(Path.GetTempPath(), tmpName);
        File.WriteAllBytes(tempPath, datos);

        using var client = new HttpClient();
        using var form = new MultipartFormDataContent();
        using var stream = File.OpenRead(tempPath);

        var content = new StreamContent(stream);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream"); // o "application/pdf"

        form.Add(content, "file", tmpName);

        HttpResponseMessage response;
        try
        {
            response = await client.PostAsync(url, form);
        }
        finally
        {
            // Also when the post throws, so no temp file stays behind.
            try { File.Delete(tempPath); } catch {}
        }

        return response;
    }
}
