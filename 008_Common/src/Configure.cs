/*
 * Every property reads or writes one key through Str, Int and Set. These take the key from the
 * calling property's name through CallerMemberName and drop its leading underscore, so renaming a
 * property renames its INI key. Reads come from the IniData loaded once in the constructor. A
 * write reloads the file, sets the key both there and in memory, and saves the whole file. Writes
 * made later by other instances reach the disk but not this instance's reads until a new instance
 * is created.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using IniParser;
using IniParser.Model;

namespace Common
{
    /// <summary>
    /// The settings of the printer in its INI file (section [Settings], each key the member's name without its '_').
    /// The file is read at construction; every setter writes its key to the file at once, so nothing needs to be
    /// saved. Missing keys read as "" or 0 (_SLTimeout: 60000 ms).
    /// </summary>
    public class Configure
    {
        private const string sSection = "Settings";
        /// <summary>
        /// Fixed per instance; several instances may share one file, as each form creates its own.
        /// </summary>
        private readonly string sIniPath;
        /// <summary>
        /// This instance's view of the file: loaded once and changed only by its own Set calls.
        /// </summary>
        private readonly IniData data;
        private readonly FileIniDataParser parser = new FileIniDataParser();

        public Configure(string sIniPath)
        {
            this.sIniPath = sIniPath;
            data = Load();
        }

        private IniData Load()
        {
            // A missing file gives an empty IniData instead of an error; reads and writes both use
            // UTF-8 without a BOM.
            return File.Exists(sIniPath) ? parser.ReadFile(sIniPath, new UTF8Encoding(false)) : new IniData();
        }

        private string Str([CallerMemberName] string sName = "")
        {
            // For example, _SLLeft looks up SLLeft, and an absent key's null becomes "". The
            // caller's name must have at least one character, since Substring(1) on "" throws.
            return data[sSection][sName.Substring(1)] ?? "";
        }

        private int Int(int nDefault = 0, [CallerMemberName] string sName = "")
        {
            int n;
            // The name is passed on explicitly because a call to Str() here would see "Int".
            // Empty, missing or non-numeric text all give nDefault, so an _SLTimeout of "abc"
            // reads as 60000.
            return int.TryParse(Str(sName), out n) ? n : nDefault;
        }

        /// <summary>
        /// Writes the key into the file as it is now, so keys that another instance wrote meanwhile stay.
        /// </summary>
        private void Set(object value, [CallerMemberName] string sName = "")
        {
            // Read again so that a key another instance wrote after this one loaded is not lost
            // when the file is saved.
            IniData file = Load();
            // The text goes first into this instance's data, so its getter agrees without a
            // reload, and then into the reloaded copy.
            file[sSection][sName.Substring(1)] = data[sSection][sName.Substring(1)] = value.ToString();
            // Rewrites the whole file on every set: DocForm's Sign, which sets twelve keys, saves
            // the file twelve times.
            parser.WriteFile(sIniPath, file, new UTF8Encoding(false));
        }

        // General
        public int _Language { get { return Int(); } set { Set(value); } }
        public int _Advanced { get { return Int(); } set { Set(value); } }
        public int _Msg { get { return Int(); } set { Set(value); } }
        public int _WriteToLog { get { return Int(); } set { Set(value); } }
        public int _Signature { get { return Int(); } set { Set(value); } }
        public int _IsModal { get { return Int(); } set { Set(value); } }
        public int _DynamicSign { get { return Int(); } set { Set(value); } }
        public int _DynamicMoreSign { get { return Int(); } set { Set(value); } }
        public int _Relative { get { return Int(); } set { Set(value); } }
        public int _Replace { get { return Int(); } set { Set(value); } }
        public int _OffsetHorizontal { get { return Int(); } set { Set(value); } }
        public int _OffsetVertical { get { return Int(); } set { Set(value); } }
        public string _ReplaceFrom { get { return Str(); } set { Set(value); } }
        public string _ReplaceTo { get { return Str(); } set { Set(value); } }

        // E-mail
        public int _Email { get { return Int(); } set { Set(value); } }
        public int _BodyType { get { return Int(); } set { Set(value); } }
        public string _Subject { get { return Str(); } set { Set(value); } }
        public string _Body { get { return Str(); } set { Set(value); } }
        public string _HtmlPath { get { return Str(); } set { Set(value); } }
        public string _Attachment { get { return Str(); } set { Set(value); } }
        /// <summary>
        /// frmLicense writes this before each send.
        /// </summary>
        public string _LicenseEmail { get { return Str(); } set { Set(value); } }

        // Archive, naming and external programs
        public int _SaveSigned { get { return Int(); } set { Set(value); } }
        public int _SaveFailed { get { return Int(); } set { Set(value); } }
        public int _Subfolder { get { return Int(); } set { Set(value); } }
        public int _ChangeName { get { return Int(); } set { Set(value); } }
        public int _RightClickSave { get { return Int(); } set { Set(value); } }
        public int _StartIncrementNumber { get { return Int(); } set { Set(value); } }
        public int _ExternalSoft { get { return Int(); } set { Set(value); } }
        public int _ExternalSoftAfter { get { return Int(); } set { Set(value); } }
        public string _SignedPath { get { return Str(); } set { Set(value); } }
        public string _FailedPath { get { return Str(); } set { Set(value); } }
        public string _BaseFileName { get { return Str(); } set { Set(value); } }
        public string _ExternalSoftPath { get { return Str(); } set { Set(value); } }
        public string _ExternalSoftPathAfter { get { return Str(); } set { Set(value); } }

        // Print
        public int _Print { get { return Int(); } set { Set(value); } }
        public int _ShowPrintDialog { get { return Int(); } set { Set(value); } }
        public string _PrinterName { get { return Str(); } set { Set(value); } }

        // Sign type (0 none, 1 SafeNet smart-sign, 2 direct, 3 image only, 4 ValroTo server) and the last signed URL
        public int _SignType { get { return Int(); } set { Set(value); } }
        public string _URL { get { return Str(); } set { Set(value); } }

        // 1: SafeNet smart-sign
        public int _SSPort { get { return Int(); } set { Set(value); } }
        public string _SSCard { get { return Str(); } set { Set(value); } }
        public string _SSServer { get { return Str(); } set { Set(value); } }

        // 2: direct sign with a card of the card list; _PIN is encrypted, _Page is "0" all, "-1" last, else a number
        public int _Notary { get { return Int(); } set { Set(value); } }
        public int _NotaryCur { get { return Int(); } set { Set(value); } }
        public int _NotaryImg { get { return Int(); } set { Set(value); } }
        public int _ByDemand { get { return Int(); } set { Set(value); } }
        public int _SNCert { get { return Int(); } set { Set(value); } }
        public int _EmptyPIN { get { return Int(); } set { Set(value); } }
        public int _Visible { get { return Int(); } set { Set(value); } }
        public int _Left { get { return Int(); } set { Set(value); } }
        public int _Top { get { return Int(); } set { Set(value); } }
        public int _Width { get { return Int(); } set { Set(value); } }
        public int _Height { get { return Int(); } set { Set(value); } }
        public int _RTL { get { return Int(); } set { Set(value); } }
        public int _Date { get { return Int(); } set { Set(value); } }
        public int _Labels { get { return Int(); } set { Set(value); } }
        public int _ImageView { get { return Int(); } set { Set(value); } }
        public string _CertList { get { return Str(); } set { Set(value); } }
        public string _Certificate { get { return Str(); } set { Set(value); } }
        public string _PIN { get { return Str(); } set { Set(value); } }
        public string _SerialNumber { get { return Str(); } set { Set(value); } }
        public string _SignName { get { return Str(); } set { Set(value); } }
        public string _Page { get { return Str(); } set { Set(value); } }
        public string _Reason { get { return Str(); } set { Set(value); } }
        public string _Location { get { return Str(); } set { Set(value); } }
        public string _Information { get { return Str(); } set { Set(value); } }
        public string _By { get { return Str(); } set { Set(value); } }
        public string _ImagePath { get { return Str(); } set { Set(value); } }
        public string _NotaryProps { get { return Str(); } set { Set(value); } }

        // 3: image only
        public int _IOLeft { get { return Int(); } set { Set(value); } }
        public int _IOTop { get { return Int(); } set { Set(value); } }
        public int _IOWidth { get { return Int(); } set { Set(value); } }
        public int _IOHeight { get { return Int(); } set { Set(value); } }
        public string _IOPage { get { return Str(); } set { Set(value); } }
        public string _IOImagePath { get { return Str(); } set { Set(value); } }

        // 4: ValroTo signing server; _SLPassword is encrypted, _SLTimeout in ms
        public int _SLLeft { get { return Int(); } set { Set(value); } }
        public int _SLTop { get { return Int(); } set { Set(value); } }
        public int _SLWidth { get { return Int(); } set { Set(value); } }
        public int _SLHeight { get { return Int(); } set { Set(value); } }
        /// <summary>
        /// DocForm writes 1 or 0 here for each placed signature and restores the saved value
        /// afterwards.
        /// </summary>
        public int _SLRelative { get { return Int(); } set { Set(value); } }
        /// <summary>
        /// DocForm writes 1 when the chosen page is the last page, else 0.
        /// </summary>
        public int _SLLastPage { get { return Int(); } set { Set(value); } }
        public int _SLImageOnly { get { return Int(); } set { Set(value); } }
        /// <summary>
        /// 60000 ms is also used when the key is present but not a number.
        /// </summary>
        public int _SLTimeout { get { return Int(60000); } set { Set(value); } }
        public string _SLPrimaryURL { get { return Str(); } set { Set(value); } }
        public string _SLSecondaryURL { get { return Str(); } set { Set(value); } }
        public string _SLPort { get { return Str(); } set { Set(value); } }
        public string _SLUserID { get { return Str(); } set { Set(value); } }
        /// <summary>
        /// Holds the output of CryptUtility.Encrypt, never the plain text; DocForm encrypts before
        /// it sets this.
        /// </summary>
        public string _SLPassword { get { return Str(); } set { Set(value); } }
        public string _SLReason { get { return Str(); } set { Set(value); } }
        public string _SLLocation { get { return Str(); } set { Set(value); } }
        public string _SLContact { get { return Str(); } set { Set(value); } }
        public string _SLImagePath { get { return Str(); } set { Set(value); } }
    }
}
