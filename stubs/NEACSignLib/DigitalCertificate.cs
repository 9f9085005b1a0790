// Stand-in for NEACSignLib's certificate part (a commercial signing library, not served): the user's store
// certificates, and their status by CRL (from the certificate's distribution points), OCSP (from its authority
// information access) or chain, checked with BouncyCastle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace NEACSignLib.Certificates
{
    public enum CertificateStatus { Ok, Expired, Revoked, CRLDistributionPointNotFound, CRLNotFound }

    public enum VerificationType { CRL, OCSP, Chain }

    public static class DigitalCertificate
    {
        public static List<X509Certificate2> LoadCertificate(bool onlyValid)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().Where(c => !onlyValid || c.Verify()).ToList();
            }
        }

        public static CertificateStatus VerifyDigitalCertificate(X509Certificate2 certificate, VerificationType type)
        {
            if (DateTime.Now > certificate.NotAfter || DateTime.Now < certificate.NotBefore)
                return CertificateStatus.Expired;
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            bool trusted = chain.Build(certificate);
            if (type == VerificationType.Chain)
                return trusted ? CertificateStatus.Ok : CertificateStatus.CRLNotFound;
            BcCertificate cert = new BcCertificate(certificate.RawData);
            BcCertificate issuer = new BcCertificate((chain.ChainElements.Count > 1 ? chain.ChainElements[1].Certificate : certificate).RawData);
            return type == VerificationType.CRL ? CheckCrl(cert, issuer) : CheckOcsp(cert, issuer);
        }

        static CertificateStatus CheckCrl(BcCertificate cert, BcCertificate issuer)
        {
            Asn1OctetString extension = cert.GetExtensionValue(X509Extensions.CrlDistributionPoints);
            List<string> urls = extension == null ? new List<string>() : CrlDistPoint.GetInstance(extension.GetOctets()).GetDistributionPoints()
                .Where(p => p.DistributionPointName?.Type == DistributionPointName.FullName)
                .SelectMany(p => GeneralNames.GetInstance(p.DistributionPointName.Name).GetNames())
                .Where(n => n.TagNo == GeneralName.UniformResourceIdentifier).Select(n => n.Name.ToString()).ToList();
            if (urls.Count == 0)
                return CertificateStatus.CRLDistributionPointNotFound;
            foreach (string url in urls)
            {
                try
                {
                    Org.BouncyCastle.X509.X509Crl crl = new Org.BouncyCastle.X509.X509CrlParser().ReadCrl(new WebClient().DownloadData(url));
                    crl.Verify(issuer.GetPublicKey());
                    return crl.IsRevoked(cert) ? CertificateStatus.Revoked : CertificateStatus.Ok;
                }
                catch (Exception)
                {
                }
            }
            return CertificateStatus.CRLNotFound;
        }

        // No OCSP responder named counts as no distribution point, so that the caller goes on to the chain.
        static CertificateStatus CheckOcsp(BcCertificate cert, BcCertificate issuer)
        {
            Asn1OctetString extension = cert.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            string url = extension == null ? null : AuthorityInformationAccess.GetInstance(extension.GetOctets()).GetAccessDescriptions()
                .Where(d => d.AccessMethod.Equals(AccessDescription.IdADOcsp) && d.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                .Select(d => d.AccessLocation.Name.ToString()).FirstOrDefault();
            if (url == null)
                return CertificateStatus.CRLDistributionPointNotFound;
            try
            {
                OcspReqGenerator generator = new OcspReqGenerator();
                generator.AddRequest(new CertificateID(CertificateID.HashSha1, issuer, cert.SerialNumber));
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/ocsp-request";
                OcspResp response = new OcspResp(client.UploadData(url, generator.Generate().GetEncoded()));
                BasicOcspResp basic = (BasicOcspResp)response.GetResponseObject();
                BcCertificate responder = basic.GetCerts().FirstOrDefault(c => !c.Equals(issuer));
                if (responder != null)
                    responder.Verify(issuer.GetPublicKey());
                if (!basic.Verify((responder ?? issuer).GetPublicKey()))
                    return CertificateStatus.CRLNotFound;
                SingleResp single = basic.Responses.First(r => r.GetCertID().SerialNumber.Equals(cert.SerialNumber));
                object status = single.GetCertStatus();
                return status == null ? CertificateStatus.Ok : status is RevokedStatus ? CertificateStatus.Revoked : CertificateStatus.CRLNotFound;
            }
            catch (Exception)
            {
                return CertificateStatus.CRLNotFound;
            }
        }
    }
}
