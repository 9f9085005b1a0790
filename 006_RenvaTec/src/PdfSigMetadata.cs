namespace RenvaTec
{
    /// <summary>
    /// An enum that declares the level of modifications that are permitted after a document has been certified.
    /// </summary>
    public enum PDF_CERTIFICATION_LEVEL
    {
        /// <summary>When the document does not have a certification signature, this value is returned.</summary>
        NOT_CERTIFIED,

        /// <summary>This is the most stringent level of certification, in which no changes of any kind are permitted to any page in the document. Filling in forms, instantiating page templates, and signing the document (creating other signatures that are not certification signatures) are all prohibited. An example of where this might be used is when submitting a legal document that is not to be changed in any way, such as the legal filing with a court of a sworn statement by a process server that the process server served a summons.</summary>
        CERTIFIED_NO_CHANGES_ALLOWED,

        /// <summary>Permitted changes are filling in forms, instantiating page templates, and signing; other changes invalidate the certification.</summary>
        CERTIFIED_FORM_FILLING,

        /// <summary>Permitted changes are the same as for <see cref="CERTIFIED_FORM_FILLING"/>, as well as annotation creation, deletion, and modification; other changes invalidate the certification. An example where this would be deemed useful is for a governing board approving (by means of signing) the minutes of a meeting, while still permitting the members to add their comments by means of annotations.</summary>
        CERTIFIED_FORM_FILLING_AND_ANNOTATIONS
    }

    /// <summary>
    /// PDF Signing additional Metadata
    /// </summary>
    public class PDF_SIG_METADATA
    {
        /// <summary>
        /// Why did signer sign
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Where did signer sign
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Contact Informatio of the Signer
        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        /// PDF signing certification level
        /// </summary>
        public PDF_CERTIFICATION_LEVEL Certification { get; set; }
    }
}
