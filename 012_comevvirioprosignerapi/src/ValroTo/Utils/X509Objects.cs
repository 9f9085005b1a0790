/*
 * Holds a BouncyCastle signing certificate and its chain exactly as the caller set them and
 * returns the same references. Only the _MSObject getter converts, building a new X509Certificate2
 * from each DER encoding on every call, or null while no chain is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace ValroTo.Utils
{
  /// <summary>
  /// The signing certificate and its chain, also as .NET certificates for the PDF signature.
  /// </summary>
  public class X509Objects : IX509Objects
  {
    private X509Certificate mSigningCertificate;
    private List<X509Certificate> mChain;

    public X509Certificate GetSigningCertificate()
    {
      return mSigningCertificate;
    }

    public void SetSigningCertificate(X509Certificate cert)
    {
      mSigningCertificate = cert;
    }

    public List<X509Certificate> GetSigningCertificateChain()
    {
      return mChain;
    }

    public void SetSigningCertificateChain(List<X509Certificate> chain)
    {
      mChain = chain;
    }

    public List<X509Certificate2> GetSigningCertificateChain_MSObject()
    {
      // List order is kept, so positions in the chain stay as the caller set them.
      return mChain?.Select(c => new X509Certificate2(c.GetEncoded())).ToList();
    }
  }
}
