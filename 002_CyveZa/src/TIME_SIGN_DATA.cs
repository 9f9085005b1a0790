/*
 * Carries a signed time-stamp token as ASN.1 plus a required-certificate flag.
 */
using Org.BouncyCastle.Asn1;

namespace CyveZa
{
  public class TIME_SIGN_DATA
  {
    public Org.BouncyCastle.Asn1.Asn1Object signedTsToken { get; set; }
    public bool isCertRequired { get; set; }
  }
}
