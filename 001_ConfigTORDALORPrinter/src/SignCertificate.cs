/*
 * Holds one signing certificate entry and converts it to and from a comma-separated string in the
 * order Name, Cert, SN, PIN, Notary. Notary is kept as the text "1" or "0", so it round-trips
 * through that string unchanged.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace ConfigTORDALORPrinter
{
    public class SignCertificate
    {
        public string Name { get; set; }
        public string Cert { get; set; }
        public string PIN { get; set; }
        public string SN { get; set; }
        public string Notary { get; set; }

        public SignCertificate(string name, string cert, string pin, string sn, bool notary = false)
        {
            PIN = pin;
            Name = name;
            SN = sn;
            Cert = cert;
            Notary = notary ? "1" : "0";
        }

        /// <summary>
        /// Copies each property from itm, so a null itm throws NullReferenceException.
        /// </summary>
        public SignCertificate(SignCertificate itm)
        {
            PIN = itm.PIN;
            Name = itm.Name;
            SN = itm.SN;
            Cert = itm.Cert;
            Notary = itm.Notary;
        }

        /// <summary>
        /// For example, Name A, Cert B, SN C, PIN 12 and Notary true give "A,B,C,12,1". A comma
        /// inside any field shifts the later fields when parsed back.
        /// </summary>
        public string GetCertString()
        {
            return (Name + "," + Cert + "," + SN + "," + PIN + "," + Notary);
        }

        /// <summary>
        /// Needs at least three fields, otherwise asCerts[2] throws IndexOutOfRangeException;
        /// "A,B,C" yields PIN "" and Notary "0".
        /// </summary>
        public SignCertificate(string sCert)
        {
            string[] asCerts = sCert.Split(',');
            Name = asCerts[0];
            Cert = asCerts[1];
            SN = asCerts[2];
            Notary = "0";

            if (asCerts.Count() < 4)
            {
                PIN = "";
            }
            else
            {
                PIN = asCerts[3];
            }

            // Exactly four fields keep Notary "0"; five or more take the fifth, and any further
            // fields are ignored.
            if (asCerts.Count() == 4)
            {
                Notary = "0";
            }
            else
            {
                if (asCerts.Count() > 4)
                {
                    Notary = asCerts[4];
                }
            }
        }
    }
}
