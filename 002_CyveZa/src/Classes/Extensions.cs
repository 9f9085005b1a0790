using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using RenvaTec;

namespace CyveZa.Classes
{
    public static class Extensions
    {
        public static byte[] ComputeHash(this byte[] data, CTDigestAlg digestAlg)
        {
            return DigestUtilities.CalculateDigest(Mappings.CTDigest2HashAlg(digestAlg), data);
        }

        /// <summary>
        /// A hash code of the bytes themselves, so equal contents give equal codes.
        /// </summary>
        public static int GetHashCodeEx(this byte[] data)
        {
            return Arrays.GetHashCode(data);
        }
    }
}
