using System.IO;

namespace dalbeLix.Common
{
    class nFolder
    {
        // Under %APPDATA%: <SignTSA><use>1</use><url>TSA address</url></SignTSA>; use 0 signs without a timestamp.
        internal static string fTSA = Path.Combine("dalbeLix", "SignTSA.xml");
    }
}
