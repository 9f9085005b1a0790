using System;
using System.Collections.Generic;

namespace RenvaTec
{
    /// <summary>
    /// Defines the error types returned by the function calls.
    /// </summary>
    public enum ERR
    {
        /// <summary>
        /// Input Buffer is Empty
        /// </summary>
        INPUT_BUFFER_EMPTY = 0x00000001,
        /// <summary>
        /// Slot Not Found
        /// </summary>
        SLOT_NOT_FOUND = 0x00000002,
        /// <summary>
        /// Session Error
        /// </summary>
        FAILED_TO_OPEN_SESSION = 0x00000003,
        /// <summary>
        /// Incorrect Pin
        /// </summary>
        INCORRECT_PIN = 0x00000004,
        /// <summary>
        /// Pin Locked
        /// </summary>
        PIN_LOCKED = 0x00000005,
        /// <summary>
        /// Token Error
        /// </summary>
        TOKEN_ERROR = 0x00000006,
        /// <summary>
        /// Login Error
        /// </summary>
        LOGIN_FAILED = 0x00000007,
        /// <summary>
        /// Key Not Found
        /// </summary>
        KEY_NOT_FOUND = 0x00000008,
        /// <summary>
        /// Sign Error
        /// </summary>
        SIGN_ERROR = 0x00000009,
        /// <summary>
        /// General Error
        /// </summary>
        GENERAL_ERROR = 0x0000000A,
        /// <summary>
        /// Internal Error (don't have a better code for this yet)
        /// </summary>
        OBJECT_HANDLE_INVALID = 0x0000000B,
        /// <summary>
        /// Reset Cache Error
        /// </summary>
        RESET_CACHE_ERROR = 0x0000000C,
        /// <summary>
        /// Dispose Session Error
        /// </summary>
        DISPOSE_SESSION_ERROR = 0x0000000D,
        /// <summary>
        /// Input error
        /// </summary>
        INPUT_ERROR = 0x0000000E,
        /// <summary>
        /// File corrupt
        /// </summary>
        FILE_CORRUPT = 0x0000000F,
        /// <summary>
        /// Signature Limit
        /// </summary>
        SIG_LIMIT = 0x00000010,
        /// <summary>
        /// Signature Field Creation
        /// </summary>
        SIG_FIELD_CREATION = 0x00000011,
        /// <summary>
        /// Signature Dictionary Creation
        /// </summary>
        SIG_DICTIONARY_CREATION = 0x00000012,
        /// <summary>
        /// Failed to set signature deferred
        /// </summary>
        SET_SIGNATURE_DEFERRED = 0x00000013,
        /// <summary>
        /// Temporary Certificate Error
        /// </summary>
        TEMP_CERT_ERROR = 0x00000014,
        /// <summary>
        /// Verification Error
        /// </summary>
        VERIFICATION_ERROR = 0x00000015,
        /// <summary>
        /// Pin Blocked Code
        /// </summary>
        PIN_BLOCKED = 0x00000016,
        /// <summary>
        /// Decryption Failed
        /// </summary>
        DECRYPTION_FAILED = 0x00000017,
        /// <summary>
        /// timestamp acquire error 
        /// </summary>
        HTTP_ERROR = 0x00000018,
        /// <summary>
        /// These codes continue the sequence 0x19 to 0x1C; the extra leading zero digit in the
        /// literals does not change their values.
        /// </summary>
        TSA_EXTERNAL_ACQUIRE_ERROR = 0x000000019,
        /// <summary>
        /// No signers were found.
        /// </summary>
        NO_SIGNERS = 0x00000001A,
        /// <summary>
        /// Generating a key failed.
        /// </summary>
        KEY_GENERATION_ERROR = 0x00000001B,
        /// <summary>
        /// Deleting a key failed.
        /// </summary>
        KEY_DELETE_ERROR = 0x00000001C
    }
}
