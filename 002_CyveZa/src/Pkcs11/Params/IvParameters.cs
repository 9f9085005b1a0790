using System;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Sf.Pkcs11;
using Net.Sf.Pkcs11.Wrapper;

namespace CyveZa.Pkcs11.Params
{
    /// <summary>
    /// The initialisation vector of a block cipher mechanism (CKM_AES_CBC_PAD); cleared on Dispose.
    /// </summary>
    public class IvParameters : IMechanismParameters, IDisposable
    {
        private readonly byte[] _iv;

        public IvParameters(byte[] iv)
        {
            _iv = iv;
        }

        public IMechanism ToMechanism(CKM type, Pkcs11InteropFactories factories)
        {
            return factories.MechanismFactory.Create((ulong)type, _iv);
        }

        public void Dispose()
        {
            Array.Clear(_iv, 0, _iv.Length);
        }
    }
}
