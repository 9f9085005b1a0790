/*
 * Reads certificates from the Windows personal certificate store. The name-based methods open the
 * local machine store, while the serial-number lookup opens the current user's store, so a
 * certificate found by one may not be found by the other. Each method opens with OpenExistingOnly,
 * so a missing store makes the open fail instead of creating the store.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace ValroTo.Utils
{
    public class CertificatesStore
    {
        public static List<String> GetCertificatesNames()
        {
            List<String> l_certNames = new List<string>();
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.OpenExistingOnly);
            foreach (X509Certificate2 x509 in store.Certificates)
            {
                l_certNames.Add(x509.GetNameInfo(X509NameType.SimpleName, false));
            }
            store.Close();
            return l_certNames;
        }

        public static X509Certificate2 GetCertificate(String Name)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.OpenExistingOnly);
            foreach (X509Certificate2 x509 in store.Certificates)
            {
                // Exact, case-sensitive match on the simple name. The first matching certificate
                // wins, and null means none matched.
                if (x509.GetNameInfo(X509NameType.SimpleName, false) == Name)
                {
                    store.Close();
                    return x509;
                }
            }
            store.Close();
            return null;
        }

        public static X509Certificate2 GetCertificateBySerialNumber(String certSerialToLookFor)
        {
            
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            foreach (X509Certificate2 x509 in store.Certificates)
            {
                

                // Compares in lower case so serials written in either case match; a null argument
                // throws here.
                if (certSerialToLookFor.ToLower() == x509.SerialNumber.ToLower())
                {
                    store.Close();
                    return x509;
                }
            }
            store.Close();
            return null;
        }
    }

}
