/*
 * Holds a signing certificate's name, certificate text, serial, PIN and a notary flag stored as
 * "1" or "0", and converts it to and from one comma-separated string. GetCertString writes the
 * fields in the same order that the string constructor reads back by position.
 */
namespace Common
{
    using System.Linq;
    public class SignCertificate
    {
       
        public string Name { get; set; }
        public string PIN { get; set; }
        public string SN { get; set; }
        public string Cert { get; set; }
        public string Notary { get; set; }
    
        public SignCertificate(string name,
                               string cert,
                               string pin,
                               string sn,
                               bool notary=false)
        {
            PIN = pin;
            Name = name;
            SN = sn;
            Cert = cert;
            Notary =notary?"1":"0";
        }
        public SignCertificate(SignCertificate itm)
        {
            PIN = itm.PIN;
            Name = itm.Name;
            SN = itm.SN;
            Cert = itm.Cert;
            Notary = itm.Notary;
        }

        public string GetCertString()
        {
            return Name + "," + Cert + "," + SN + "," + PIN + "," + Notary;
        }

        /// <summary>
        /// Needs at least three comma-separated parts, or indexing throws; a comma inside any field
        /// shifts every later field.
        /// </summary>
        public SignCertificate(string sCert)
        {
            string[] c = sCert.Split(',');
            Name = c[0];
            Cert = c[1];
            SN = c[2];
            // With exactly three parts, PIN is empty and Notary stays null, so GetCertString then
            // ends with an empty field.
            if (c.Count() < 4)
                PIN = "";
            else
            {
                PIN = c[3];
                Notary = "0";
            }

            if (c.Count()==4)
            {
                Notary = "0";
                return;
            }

            // Extra parts beyond the fifth are ignored, e.g. "n,c,s,p,1,x" gives Notary "1".
            if (c.Count() > 4)
            {
                Notary = c[4];
            }

        }
    }
    }
