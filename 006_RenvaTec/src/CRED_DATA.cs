using System;

namespace RenvaTec
{
    /// <summary>
    /// enumeration to specify Slot find method
    /// </summary>
    public enum SLOT_FIND_BY
    {
        /// <summary>
        /// To specify slot id
        /// </summary>
        SLOT_ID,
        /// <summary>
        /// To specify slot label
        /// </summary>
        LABEL
    };

    /// <summary>
    /// Signing implementation interface
    /// </summary>
    public enum SIGN_INTERFACE
    {
        /// <summary>
        /// PKCS11 Interface e.g hardware token
        /// </summary>
        PKCS11,

        /// <summary>
        /// CNG Interface e.g microsoft software provider
        /// </summary>
        CNG
    };

    /// <summary>
    /// Credentails required for token login/session fetch
    /// </summary>
    public class CRED_DATA
    {
        #region CTAPI

        /// <summary>
        /// Constructor
        /// </summary>
        public CRED_DATA()
        {
            // SLOT_ID is also the enum default (0), so this line only makes the choice explicit;
            // with it, the Slot number identifies the slot rather than Label.
            SlotFind = SLOT_FIND_BY.SLOT_ID;
        }

        /// <summary>
        /// Certificate ID, used as C_FindObjectInit pAttribute - Sha1 hash
        /// </summary>
        public string CertId { get; set; }

        /// <summary>
        /// Slot Attribute
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// Slot Attribute
        /// </summary>
        public int Slot { get; set; }

        /// <summary>
        /// Slot Attribute
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// User PIN (CKU_USER) or Supervisor PIN (CKU_SO)
        /// </summary>
        public string PIN { get; set; }

        /// <summary>
        /// Find Slot by, 0(zero) = ulSlotID, 1 = Label
        /// PKCS#11: To distinguish slot which has multiple tokens
        /// CryptSignHash: NCrypt key name identifier invokes CT_Provider 
        /// </summary>
        public SLOT_FIND_BY SlotFind { get; set; }
        #endregion

        /// <summary>
        /// Unique signing key label
        /// </summary>
        public string KeyLabel { get; set; }

        /// <summary>
        /// Signing API chosen
        /// </summary>
        public SIGN_INTERFACE SignInterface { get; set; }

        /// <summary>
        /// Optional, Custom object to be used for callback hook
        /// </summary>
        public object Custom { get; set; }
    }
}
