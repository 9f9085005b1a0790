/*
 * Pairs a CTResult status with signed hash bytes, returned by the signing and timestamp delegates
 * taking byte arrays.
 */
namespace RenvaTec
{
    public class SignHashResult
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public SignHashResult(CTResult result, byte[] signedHash)
        {
            Result = result;
            SignedHash = signedHash;
        }

        public CTResult Result { get; set; }

        public byte[] SignedHash { get; set; }
    }
}
