/*
 * Groups shared values: a backtick separator character, a zero start-up constant, and mutable
 * static strings naming a remote XML location and local XML, zip and exe files.
 */
namespace dalbeLix.Helpers
{
    public class nConst
    {
        public const char CHARSPLIT = '`';
        public const int startUp = 0;

        public static string linkXML = "https://update.example/app/update/version.xml";
        public static string LocalVersionApp = "vrs.xml";
        public static string ZipUpdateFile = "autoUpd.zip";
        public static string UpdateFile = "autoUpd.exe";
    }
}
