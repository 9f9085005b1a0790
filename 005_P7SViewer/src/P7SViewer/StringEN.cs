/*
 * Holds the Romanian interface text of the viewer as static fields: property labels for the signer
 * list, status messages, message box captions, and file dialog titles and filters. The fields are
 * non-readonly statics read without an instance, and the constructor sets no state.
 */
namespace P7SViewer
{
    internal class StringEN
    {
        internal static string listViewIntegrityPropertiesCertificateStatus = "Integritate semnatura electronica";
        internal static string listViewSignedFilePropertiesCertificateStatus = "Status certificat digital";
        internal static string listViewSignedFilePropertiesIssuer = "Emis de";
        internal static string listViewSignedFilePropertiesSignedDocumentName = "Nume document";
        internal static string listViewSignedFilePropertiesSigningAlgorithm = "Algoritm semnare";
        internal static string listViewSignedFilePropertiesSigningDate = "Data semnaturii";
        internal static string listViewSignedFilePropertiesSubjectName = "Nume semnatar";
        internal static string listViewSignedFilePropertiesTSAServer = "Server marcare temporala";
        internal static string messageIntegrityOK = "Semnatura este nemodificata";
        internal static string MessageBoxError = "Eroare";
        internal static string MessageBoxInformation = "Informații";
        internal static string MessageBoxSaveP7SUnsignedFile = "Documentul a fost salvat cu succes.";
        internal static string MessageBoxWarning = "Atenționare";
        /// <summary>
        /// The filter uses the file dialog syntax of description and pattern pairs split by bars;
        /// the first entry lists the same three extensions, joined by semicolons, that Program
        /// accepts on the command line.
        /// </summary>
        internal static string openP7SSignedFileFilter = "Toate fisierele semnate|*.p7s;*.p7m;*.cms|Documente P7S (p7s)|*.p7s";
        internal static string openP7SUnsignedFileTitle = "Selectati fisierul semnat";
        internal static string saveP7SUnsignedFileFilterAll = "Toate fisierele|*.*";
        internal static string saveP7SUnsignedFileFilterFileType = "Tip document ";
        internal static string saveP7SUnsignedFileTitle = "Salvati fisierul nesemnat (original)";
        internal static string SignerStatusCertificateStatusValid = "Certificatul nu este expirat";
        internal static string SignerStatusFileIsSignedOK = "Semnatura electronicca valida";
        internal static string SignerStatusInformationUnknown = "Informatie indisponibila";
        internal static string SignerStatusSignatureIsNotTimestamped = "Semnatura nu este marcata temporal";
        /// <summary>
        /// Ends with a space, like the document type label, so that text appended directly after it
        /// stays separated.
        /// </summary>
        internal static string toolStripSelectedFile = "Documentul selectat: ";

        public StringEN()
        {
        }
    }
}
