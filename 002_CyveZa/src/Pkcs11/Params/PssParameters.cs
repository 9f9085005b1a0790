/*
 * Holds the three PSS values and, together with a mechanism type, turns them into a Pkcs11Interop
 * mechanism through the factories the caller passes in.
 */
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Sf.Pkcs11;
using Net.Sf.Pkcs11.Wrapper;

namespace CyveZa.Pkcs11.Params
{
    /// <summary>
    /// CK_RSA_PKCS_PSS_PARAMS: the hash mechanism, the mask generation function and the salt length.
    /// </summary>
    public class PssParameters : IMechanismParameters
    {
        private readonly uint _hashAlg;
        private readonly uint _mgf;
        private readonly int _saltLength;

        public PssParameters(uint hashAlg, uint mgf, int saltLength)
        {
            _hashAlg = hashAlg;
            _mgf = mgf;
            _saltLength = saltLength;
        }

        /// <summary>
        /// The CKM value and the salt length are widened to ulong for the factory; the hash and MGF
        /// values pass through as given, so they must be codes that match the signing mechanism.
        /// </summary>
        public IMechanism ToMechanism(CKM type, Pkcs11InteropFactories factories)
        {
            return factories.MechanismFactory.Create((ulong)type,
                factories.MechanismParamsFactory.CreateCkRsaPkcsPssParams(_hashAlg, _mgf, (ulong)_saltLength));
        }
    }
}
