/*
 * Merges caller overrides from a SigFormat into a client configuration reply in place. Strings
 * replace the config value unless they are null, and numbers replace it unless they are negative.
 */
using ValroTo.Utils;

namespace com.evvirio.prosigner.api.utils
{
    public class Utils
    {
        public static string GetValueOrDefault(string value, string defaultVal)
        {
            // An empty string is not null, so it still overrides the configured value.
            if (value == null)
                return defaultVal;
            return value;
        }
        public static int GetValueOrDefault(int value, int defaultVal)
        {
            // Example: -1 keeps the configured value, while 0 replaces it with 0.
            if (value < 0)
                return defaultVal;
            return value;
        }

        public static void InitFromSigInfo(SigFormat sigFormat, JSON_CLIENT_CONFIG_REPLY signatureConfig)
        {
            signatureConfig.Reason = GetValueOrDefault(sigFormat.Reason, signatureConfig.Reason);
            signatureConfig.Contact = GetValueOrDefault(sigFormat.Contact, signatureConfig.Contact);
            signatureConfig.Location = GetValueOrDefault(sigFormat.Location, signatureConfig.Location);
            signatureConfig.sigpage = GetValueOrDefault(sigFormat.sigpage, signatureConfig.sigpage);
            signatureConfig.ImageBase64 = GetValueOrDefault(sigFormat.ImageBase64, signatureConfig.ImageBase64);

            signatureConfig.x_cordinate = GetValueOrDefault(sigFormat.xCordinate, signatureConfig.x_cordinate);
            signatureConfig.y_cordinate = GetValueOrDefault(sigFormat.yCordinate, signatureConfig.y_cordinate);
            signatureConfig.width = GetValueOrDefault(sigFormat.imageWidth, signatureConfig.width);
            signatureConfig.height = GetValueOrDefault(sigFormat.imageHeight, signatureConfig.height);
            signatureConfig.FontID = GetValueOrDefault(sigFormat.fontid, signatureConfig.FontID);
            signatureConfig.FontSize = GetValueOrDefault(sigFormat.fontSize, signatureConfig.FontSize);

            // ImageOnly has no "unset" value, so it always overwrites the config. False sets 0
            // even when the configuration had 1.
            signatureConfig.ImageOnly = sigFormat.ImageOnly ? 1 : 0;
        }
    }
}
