// Stand-in for the wrapper class of the commercial Debenu Quick PDF Library 10.16 (the native Windows
// DebenuPDFLibraryDLL1016.dll can't be had). The library counts as loaded when the file is where the caller
// says; UnlockKey accepts no key, so Unlocked() stays 0 and the members behind that check have plain bodies.
using System.IO;

namespace DebenuPDFLibraryDLL1016
{
    public class PDFLibrary
    {
        private readonly bool loaded;

        public PDFLibrary(string dllFileName)
        {
            loaded = File.Exists(dllFileName);
        }

        public bool LibraryLoaded()
        {
            return loaded;
        }

        /// <summary>
        /// No unlock key is valid: the library stays locked and 0 is returned.
        /// </summary>
        public int UnlockKey(string licenseKey)
        {
            return 0;
        }

        public int Unlocked()
        {
            return 0;
        }

        public int LoadFromFile(string fileName, string password)
        {
            return 0;
        }

        public int SelectPage(int pageNumber)
        {
            return 0;
        }

        public double PageHeight()
        {
            return 0;
        }

        public double PageWidth()
        {
            return 0;
        }
    }
}
