/*
 * Holds raw CRL bytes for CRLLoader.AddToCach. The setter stores the caller's array itself, so
 * later changes to that array show through GetRawValue.
 */
using System;
using System.Security.Cryptography.X509Certificates;

///Purpose.........
///This object will be used to hold the downloaded crl for a given certificate.

namespace ValroTo.Utils
{
    public class CRLObject
    {
        private Byte [] m_raw_value;

        public Byte []  GetRawValue()
        {
            return m_raw_value;
        }

        public void SetRawValue(Byte [] b)
        {
            m_raw_value = b;
        }
    }
}
