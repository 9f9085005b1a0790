// Stand-in for the .NET PKCS#11 wrapper that 002_CyveZa was written against (namespaces Net.Sf.Pkcs11,
// .Objects, .Wrapper), which no registry serves. Only the members 002 calls, handing on to Pkcs11Interop 5.3.0.
// This file: the PKCS#11 constants (CK_ULONG values taken as uint, as the callers do), TokenException and the
// module-level calls.
using System;
using System.Linq;
using Net.Pkcs11Interop.HighLevelAPI;
using P = Net.Pkcs11Interop.Common;

namespace Net.Sf.Pkcs11.Wrapper
{
    public enum CKO : uint
    {
        CERTIFICATE = (uint)P.CKO.CKO_CERTIFICATE,
        PUBLIC_KEY = (uint)P.CKO.CKO_PUBLIC_KEY,
        PRIVATE_KEY = (uint)P.CKO.CKO_PRIVATE_KEY,
        SECRET_KEY = (uint)P.CKO.CKO_SECRET_KEY,
        // An HSM partition object of the vendor's own; its value is not known here, so the start of the
        // vendor-defined range stands in (a standard token has no such class).
        SLOT = (uint)P.CKO.CKO_VENDOR_DEFINED,
    }

    public enum CKA : uint
    {
        CLASS = (uint)P.CKA.CKA_CLASS,
        TOKEN = (uint)P.CKA.CKA_TOKEN,
        PRIVATE = (uint)P.CKA.CKA_PRIVATE,
        LABEL = (uint)P.CKA.CKA_LABEL,
        VALUE = (uint)P.CKA.CKA_VALUE,
        CERTIFICATE_TYPE = (uint)P.CKA.CKA_CERTIFICATE_TYPE,
        ISSUER = (uint)P.CKA.CKA_ISSUER,
        SERIAL_NUMBER = (uint)P.CKA.CKA_SERIAL_NUMBER,
        KEY_TYPE = (uint)P.CKA.CKA_KEY_TYPE,
        SUBJECT = (uint)P.CKA.CKA_SUBJECT,
        ID = (uint)P.CKA.CKA_ID,
        SENSITIVE = (uint)P.CKA.CKA_SENSITIVE,
        ENCRYPT = (uint)P.CKA.CKA_ENCRYPT,
        DECRYPT = (uint)P.CKA.CKA_DECRYPT,
        WRAP = (uint)P.CKA.CKA_WRAP,
        UNWRAP = (uint)P.CKA.CKA_UNWRAP,
        SIGN = (uint)P.CKA.CKA_SIGN,
        SIGN_RECOVER = (uint)P.CKA.CKA_SIGN_RECOVER,
        VERIFY = (uint)P.CKA.CKA_VERIFY,
        VERIFY_RECOVER = (uint)P.CKA.CKA_VERIFY_RECOVER,
        DERIVE = (uint)P.CKA.CKA_DERIVE,
        MODULUS = (uint)P.CKA.CKA_MODULUS,
        MODULUS_BITS = (uint)P.CKA.CKA_MODULUS_BITS,
        PUBLIC_EXPONENT = (uint)P.CKA.CKA_PUBLIC_EXPONENT,
        VALUE_LEN = (uint)P.CKA.CKA_VALUE_LEN,
        EXTRACTABLE = (uint)P.CKA.CKA_EXTRACTABLE,
        LOCAL = (uint)P.CKA.CKA_LOCAL,
        NEVER_EXTRACTABLE = (uint)P.CKA.CKA_NEVER_EXTRACTABLE,
        ALWAYS_SENSITIVE = (uint)P.CKA.CKA_ALWAYS_SENSITIVE,
        MODIFIABLE = (uint)P.CKA.CKA_MODIFIABLE,
        EC_PARAMS = (uint)P.CKA.CKA_EC_PARAMS,
        EC_POINT = (uint)P.CKA.CKA_EC_POINT,
        // The vendor's partition id attribute (see CKO.SLOT).
        SLOT_ID = (uint)P.CKA.CKA_VENDOR_DEFINED,
    }

    public enum CKK : uint
    {
        RSA = (uint)P.CKK.CKK_RSA,
        EC = (uint)P.CKK.CKK_EC,
        AES = (uint)P.CKK.CKK_AES,
    }

    public enum CKC : uint
    {
        X_509 = (uint)P.CKC.CKC_X_509,
    }

    public enum CKM : uint
    {
        RSA_PKCS_KEY_PAIR_GEN = (uint)P.CKM.CKM_RSA_PKCS_KEY_PAIR_GEN,
        RSA_PKCS = (uint)P.CKM.CKM_RSA_PKCS,
        RSA_PKCS_PSS = (uint)P.CKM.CKM_RSA_PKCS_PSS,
        SHA_1 = (uint)P.CKM.CKM_SHA_1,
        SHA256 = (uint)P.CKM.CKM_SHA256,
        SHA384 = (uint)P.CKM.CKM_SHA384,
        SHA512 = (uint)P.CKM.CKM_SHA512,
        EC_KEY_PAIR_GEN = (uint)P.CKM.CKM_EC_KEY_PAIR_GEN,
        ECDSA = (uint)P.CKM.CKM_ECDSA,
        AES_KEY_GEN = (uint)P.CKM.CKM_AES_KEY_GEN,
        AES_CBC_PAD = (uint)P.CKM.CKM_AES_CBC_PAD,
    }

    public enum CKR : uint
    {
        MECHANISM_INVALID = (uint)P.CKR.CKR_MECHANISM_INVALID,
        OBJECT_HANDLE_INVALID = (uint)P.CKR.CKR_OBJECT_HANDLE_INVALID,
        PIN_INCORRECT = (uint)P.CKR.CKR_PIN_INCORRECT,
        PIN_LOCKED = (uint)P.CKR.CKR_PIN_LOCKED,
        SESSION_HANDLE_INVALID = (uint)P.CKR.CKR_SESSION_HANDLE_INVALID,
        USER_ALREADY_LOGGED_IN = (uint)P.CKR.CKR_USER_ALREADY_LOGGED_IN,
        USER_NOT_LOGGED_IN = (uint)P.CKR.CKR_USER_NOT_LOGGED_IN,
        CRYPTOKI_ALREADY_INITIALIZED = (uint)P.CKR.CKR_CRYPTOKI_ALREADY_INITIALIZED,
    }

    public class TokenException : Exception
    {
        public TokenException(CKR errorCode, string message, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public CKR ErrorCode { get; }

        // Runs a Pkcs11Interop call, turning its exception into a TokenException with the token's return value.
        internal static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (P.Pkcs11Exception e)
            {
                throw new TokenException((CKR)(uint)e.RV, e.Message, e);
            }
        }

        internal static void Call(Action call) => Call(() => { call(); return 0; });
    }

    /// <summary>
    /// Module-level calls on a slot given by its id.
    /// </summary>
    public class Pkcs11Module
    {
        readonly IPkcs11Library _library;

        internal Pkcs11Module(IPkcs11Library library)
        {
            _library = library;
        }

        ISlot GetSlot(uint slotId) =>
            TokenException.Call(() => _library.GetSlotList(P.SlotsType.WithOrWithoutTokenPresent).First(s => s.SlotId == slotId));

        public void CloseAllSessions(uint slotId) => TokenException.Call(() => GetSlot(slotId).CloseAllSessions());

        public void InitToken(uint slotId, string soPin, string label) => TokenException.Call(() => GetSlot(slotId).InitToken(soPin, label));
    }
}
