namespace RenvaTec
{
    /// <summary>
    /// PDF Signing Visible Signature Appearance
    /// </summary>
    public enum PDF_SIG_VISIBILITY
    {
        /// <summary>
        /// specifies a visible pdf signature
        /// </summary>
        VISIBLE,
        /// <summary>
        /// specifies a non visble pdf signature
        /// </summary>
        NOT_VISIBLE
    }

    /// <summary>
    /// PDF Signing visible signature
    /// </summary>
    public class PDF_VIS_SIG_APPEARANCE
    {
        /// <summary>
        /// Signature Field Location, Visible or NonVisible, Default: Visible
        /// </summary>
        public PDF_SIG_VISIBILITY Visibility { get; set; }

        /// <summary>
        /// Left dimension of the signature field in pt
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Top dimension of the signature field in pt
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Width dimension of the signature field in pt
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height dimension of the signature field in pt
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// To set if top of pdf and top of signature field are same
        /// </summary>
        public bool ZeroPointTop { get; set; }

        /// <summary>
        /// Location Page No, starts with 1, 0(zero) invalid page no, Default: first page
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Signature Form Image File Path for Image
        /// </summary>
        public IImage Image { get; set; }

        /// <summary>
        /// Image strecth to fit the width, height css properties
        /// </summary>
        public bool Stretch { get; set; }

        /// <summary>
        /// Whether to add the visible signature description or not
        /// </summary>
        public bool AddSignatureDescription { get; set; }

        /// <summary>
        /// Signer Name of the PDF Signature
        /// </summary>
        public string SignerName { get; set; }

        /// <summary>
        /// By default "[DATE_TIME]" will be replaced with date and time value.
        /// This string contains some markers that are replaced by key-values as described:
        /// [SIGNER_NAME] is replaced with the text from the signature's /Name entry.
        /// [SIGNER_DN] is replaced with the text from the signer's certificate distinguished name (DN).
        /// [LOCATION] is replaced with the text from the signature's /Location entry.
        /// [REASON] is replaced with the text from the signature's /Reason entry.
        /// [CONTACT_INFO] is replaced with the text from the signature's /ContactInfo entry.
        /// [ISSUER_CN] is replaced with the text of Common Name from the signer's certificate issuer distinguished name (DN).
        /// [CERT_SERIALNUMBER] is replaced with the text of the signer's certificate serial number in hexadecimal format.
        /// [CURRENT_YEAR] is replaced with current year,
        /// [REV] is replaced with the revision number being signed (or verified, if the signature is validated).
        /// [TOTAL_REV] is replaced with the total number of revisions in the file.
        /// [FILTER_SUBFILTER] is replaced with the text from the signature's /Filter entry and the signature's /SubFilter entry separated by a "/". If the signature does not have a /SubFilter entry, only the /Filter entry is used and there is no "/".
        /// </summary>
        public string SignatureDescriptionTemplate { get; set; } = "\r\n\r\n[SIGNER_NAME]\r\n[DATE_TIME]";

        /// <summary>
        /// If True, then a compatibility measure (appearance generation for use by viewers based on v6) is used.
        /// Opinions differ on the necessity of this compatibility measure for signatory appearances in current viewers.
        /// True includes this measure.
        /// </summary>
        public bool EnableObsoleteAdobe6Appearance { get; set; }
    }
}
