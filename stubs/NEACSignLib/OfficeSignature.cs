// Stand-in for NEACSignLib's Office part (a commercial signing library, not served; Mono has no working
// PackageDigitalSignatureManager): adds the package's signature part, an XML-DSig over a manifest of the
// package's parts (SHA-256 digests) and the signing time, made with the certificate's key.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace NEACSignLib.Office
{
    public class OfficeSignature
    {
        const string Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";
        const string SignatureType = Relationships + "/digital-signature";

        public X509Certificate2 DigitalSignatureCertificate { get; set; }

        public byte[] ApplyDigitalSignature(byte[] document)
        {
            MemoryStream package = new MemoryStream();
            package.Write(document, 0, document.Length);
            using (ZipArchive zip = new ZipArchive(package, ZipArchiveMode.Update, true))
            {
                Write(zip, "_xmlsignatures/origin.sigs", "");
                Write(zip, "_xmlsignatures/_rels/origin.sigs.rels", "<Relationships xmlns=\"" + Relationships + "\"><Relationship Id=\"rId1\" Type=\"" + SignatureType + "/signature\" Target=\"sig1.xml\"/></Relationships>");
                Edit(zip, "_rels/.rels", "</Relationships>", "<Relationship Id=\"rIdSignatureOrigin\" Type=\"" + SignatureType + "/origin\" Target=\"_xmlsignatures/origin.sigs\"/>");
                Edit(zip, "[Content_Types].xml", "</Types>", "<Default Extension=\"sigs\" ContentType=\"application/vnd.openxmlformats-package.digital-signature-origin\"/>"
                    + "<Override PartName=\"/_xmlsignatures/sig1.xml\" ContentType=\"application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml\"/>");
                XmlDocument signature = new XmlDocument();
                XmlElement manifest = signature.CreateElement("Manifest", SignedXml.XmlDsigNamespaceUrl);
                foreach (ZipArchiveEntry part in zip.Entries.Where(e => !e.FullName.StartsWith("_xmlsignatures/") && e.FullName != "[Content_Types].xml"))
                {
                    XmlElement reference = Append(manifest, "Reference", null);
                    reference.SetAttribute("URI", "/" + part.FullName);
                    Append(reference, "DigestMethod", null).SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
                    using (Stream data = part.Open())
                        Append(reference, "DigestValue", Convert.ToBase64String(SHA256.Create().ComputeHash(data)));
                }
                XmlElement content = signature.CreateElement("Content");
                content.AppendChild(manifest);
                XmlElement property = Append(content, "SignatureProperties", null);
                property = Append(property, "SignatureProperty", null);
                property.SetAttribute("Target", "#idPackageSignature");
                Append(property, "SignatureTime", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));

                SignedXml signedXml = new SignedXml(signature) { SigningKey = DigitalSignatureCertificate.GetRSAPrivateKey() };
                signedXml.Signature.Id = "idPackageSignature";
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
                signedXml.AddObject(new DataObject { Id = "idPackageObject", Data = content.ChildNodes });
                Reference objectReference = new Reference("#idPackageObject") { DigestMethod = SignedXml.XmlDsigSHA256Url, Type = "http://www.w3.org/2000/09/xmldsig#Object" };
                objectReference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(objectReference);
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(DigitalSignatureCertificate));
                signedXml.KeyInfo = keyInfo;
                signedXml.ComputeSignature();
                Write(zip, "_xmlsignatures/sig1.xml", signedXml.GetXml().OuterXml);
            }
            return package.ToArray();
        }

        static XmlElement Append(XmlElement parent, string name, string text)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name, SignedXml.XmlDsigNamespaceUrl);
            element.InnerText = text ?? "";
            return (XmlElement)parent.AppendChild(element);
        }

        static void Write(ZipArchive zip, string name, string text)
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }

        // Puts the text before the closing tag of the package's part.
        static void Edit(ZipArchive zip, string name, string closingTag, string text)
        {
            ZipArchiveEntry entry = zip.GetEntry(name);
            string xml;
            using (StreamReader reader = new StreamReader(entry.Open()))
                xml = reader.ReadToEnd();
            entry.Delete();
            Write(zip, name, xml.Replace(closingTag, text + closingTag));
        }
    }
}
