using System;
using System.Collections.Generic;

namespace RenvaTec
{
    /// <summary>
    /// PDF signing operations. Signing is either done in two steps with PrepareSignature, which
    /// fills sigContext.Hash, then SetSignature, which embeds an externally made signature; or in
    /// one call with SignDirect, which signs through the given callback. The same PDF_SIG_CONTEXT
    /// instance passes the document and its state between the steps, so it must not be swapped or
    /// reset in between. Methods that return a tuple report the document bytes alongside the
    /// status, and those bytes should be used only when the status is SUCCESS. Operations on a
    /// document that is already signed should keep AppendMode true so that earlier signatures are
    /// preserved.
    /// </summary>
    public interface IPDFSign
    {
        /// <summary>
        /// Embedding A Handwritten Signature, Open iText PDF Signature
        /// </summary>
        /// <param name="digestAlg">The digest algorithm that will be applied when signing this pdf.</param>
        /// <param name="certData">Signing certificate and it's certificate chain with CRL</param>
        /// <param name="sigAppearance">Signature Image Appearance</param>
        /// <param name="sigMetadata">User, Location and Reason of Signing</param>
        /// <param name="sigContext">Visibility and Append to Previous Signature</param>
        /// <returns>CTResult.SUCCESS</returns>
        CTResult PrepareSignature(CTDigestAlg digestAlg, CERT_DATA certData, PDF_VIS_SIG_APPEARANCE sigAppearance, PDF_SIG_METADATA sigMetadata, PDF_SIG_CONTEXT sigContext);

        /// <summary>
        /// Embed external signature into the PDF Document
        /// </summary>
        /// <param name="sigContext">Visibility and Append to Previous Signature</param>
        /// <returns>CTResult.SUCCESS</returns>
        CTResult SetSignature(PDF_SIG_CONTEXT sigContext);

        /// <summary>
        /// Calculate Signature of the PreparePDFSignature Document using sign method and 
        /// embed it to the PDF Document
        /// </summary>
        /// <param name="digestAlg">The digest algorithm that will be applied when signing this pdf.</param>
        /// <param name="certData">Signing certificate and it's certificate chain with CRL</param>
        /// <param name="sigAppearance">Signature Image Appearance</param>
        /// <param name="sigMetadata">User, Location and Reason of Signing</param>
        /// <param name="sigContext">Visibility and Append to Previous Signature</param>
        /// <param name="signMethod">Signing Function</param>
        /// <returns>CTResult.SUCCESS</returns>
        CTResult SignDirect(CTDigestAlg digestAlg, CERT_DATA certData, PDF_VIS_SIG_APPEARANCE sigAppearance, PDF_SIG_METADATA sigMetadata, PDF_SIG_CONTEXT sigContext, Func<byte[], SignHashResult> signMethod);
        
        /// <summary>
        /// Set Graphics on particular page number, coordinate location as background
        /// </summary>
        /// <param name="sigAppearance">Contains location to draw image on Graphics</param>
        /// <param name="sigContext">Contains input PDF bytes to set graphics on</param>
        /// <returns>CTResult.SUCCESS</returns>
        CTResult SetGraphicsAt(PDF_VIS_SIG_APPEARANCE sigAppearance, PDF_SIG_CONTEXT sigContext);

        /// <summary>
        /// Encrypt the PDF 
        /// </summary>
        CTResult Encrypt(PDF_SIG_CONTEXT sigContext);

        /// <summary>
        /// Validates the given signed pdf.
        /// </summary>
        /// <param name="signedPDF">The signed pdf.</param>
        /// <returns>A list of results per signature</returns>
        List<VerificationResult> ValidatePDF(byte[] signedPDF);

        /// <summary>
        /// Add form fields to a PDF document.
        /// </summary>
        /// <param name="pdf">The pdf document to which the form fields are to be added.</param>
        /// <param name="zeroPointTop">When y = 0 is the top of the page.</param>
        /// <param name="fields">An array of field data to generate the form fields with.</param>
        /// <returns>The main result and the PDF document with the form fields inserted.</returns>
        (CTResult, byte[]) AddFormFields(byte[] pdf, bool zeroPointTop, AcroFieldData[] fields);

        /// <summary>
        /// Adds form fields to an existing pdf document.
        /// </summary>
        /// <param name="pdf">The pdf document to which the form fields are to be added.</param>
        /// <param name="fields">An array of field data to generate the form fields with.</param>
        /// <returns>
        /// <see cref="CTResult.SUCCESS"/> if the fields were all added successfully else <see cref="CTResult.PDF_ERROR"/>
        /// and a byte array of the edited PDF document.
        /// </returns>
        (CTResult, byte[]) SetFormFieldValues(byte[] pdf, AcroFieldData[] fields);

        /// <summary>
        /// Retrieve the signers of a PDF.
        /// </summary>
        /// <param name="pdf">The PDF (in pdf bytes) to retrieve the signers.</param>
        /// <returns>
        /// <see cref="CTResult.SUCCESS"/> if the signers could be found else <see cref="CTResult.PDF_ERROR"/>.<br/>
        /// A string array of the signers of the specified document.
        /// </returns>
        (CTResult, string[]) GetPdfSigners(byte[] pdf);

        /// <summary>
        /// Add attachments to a PDF document. The attachments are contained in the returned PDF document.
        /// </summary>
        /// <param name="pdf">The PDF document that you want the attachments (files) to be added to.</param>
        /// <param name="files">A list of the file data in byte form.</param>
        /// <param name="filenames">The filenames of the attachments.</param>
        /// <returns>
        /// <see cref="CTResult.SUCCESS"/> if the files were added successfully else <see cref="CTResult.PDF_ERROR"/>.<br/>
        /// The PDF document with the attachments added.
        /// </returns>
        (CTResult, byte[]) AddAttachments(byte[] pdf, List<byte[]> files, List<string> filenames);

        (CTResult, byte[]) RemoveAllSignatures(byte[] pdf);
    }
}
