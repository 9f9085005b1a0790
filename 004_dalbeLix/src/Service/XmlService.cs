/*
 * Signs one element of an XML document with an X.509 certificate. It produces an enveloped
 * XML-DSig signature with a SigningTime property and returns the whole signed document as Base64
 * UTF-8. SignXmlTT78 first rejects a sign date earlier than the certificate's start date, then
 * checks revocation and loads the XML from a file path or Base64 text. It finds or creates the
 * container and signer elements and makes sure the element to sign carries a unique Id.
 * AddXAdESPropertiesTT78 adds the SigningTime object, and CustomSignedXml lets both references be
 * resolved by an id attribute of any casing.
 */
using log4net;
using NEACSignLib;
using NEACSignLib.Certificates;
using Newtonsoft.Json;
using dalbeLix.Common;
using dalbeLix.Dto;
using dalbeLix.View;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace dalbeLix.Service
{
    public class XmlService
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null on every failure and reports the reason through message, so callers should
        /// read message whenever the result is null. tagSign names the element to sign,
        /// nodeSignature the container and tagSigner the element that receives the Signature.
        /// fileData is a path when isFile is true and Base64 XML otherwise.
        /// </summary>
        public string SignXmlTT78(string fileData, string tagSign, string nodeSignature, string tagSigner, ref string message, DateTime signDate, string signingTimeText, string alg, X509Certificate2 certSign, bool isFile)
        {

            _logger.Info("GET CERT");
            // A sign date before NotBefore skips all verification and signing and falls through to
            // the final null return.
            if (signDate < certSign.NotBefore)
            {
                message = "Ngày ký không hợp lệ với ngày hiệu lực chứng thư số";
            }
            else
            {

                _logger.Info("Verify CERT");
                CertificateStatus certificateStatus = DigitalCertificate.VerifyDigitalCertificate(certSign, VerificationType.CRL);
                // Revocation is checked by CRL first. If the CRL or its distribution point cannot
                // be found, OCSP is tried, and if that result still carries one of those two
                // statuses, a chain check is tried last.
                if (certificateStatus == CertificateStatus.CRLDistributionPointNotFound || certificateStatus == CertificateStatus.CRLNotFound)
                {
                    certificateStatus = DigitalCertificate.VerifyDigitalCertificate(certSign, VerificationType.OCSP);
                }
                if (certificateStatus == CertificateStatus.CRLDistributionPointNotFound || certificateStatus == CertificateStatus.CRLNotFound)
                {
                    certificateStatus = DigitalCertificate.VerifyDigitalCertificate(certSign, VerificationType.Chain);
                }
                _logger.Info("Verify DONE");
                if (certificateStatus == CertificateStatus.Ok)
                {
                    try
                    {
                        // With no algorithm given and a SHA256RSA certificate, SHA256 is chosen
                        // and an RSA-SHA256 description is registered with CryptoConfig under the
                        // xmldsig-more URI, so SignedXml can compute a signature by that method
                        // name.
                        if (string.IsNullOrEmpty(alg) && certSign.SignatureAlgorithm.FriendlyName.ToUpper() == "SHA256RSA")
                        {
                            alg = "SHA256";
                            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                        }

                        System.Security.Cryptography.RSA privateKey = certSign.GetRSAPrivateKey();

                        // Present the XML to sign.
                        XmlDocument xmlDocumentToSign = new XmlDocument();

                        // Whitespace is kept as loaded so that the text that is digested is the
                        // same as the text the verifier later reads.
                        xmlDocumentToSign.PreserveWhitespace = true;

                        if (isFile)
                        {
                            xmlDocumentToSign.Load(fileData);
                        }
                        else
                        {
                            string dataXml = Encoding.UTF8.GetString(Convert.FromBase64String(fileData));
                            // A leading U+FEFF byte-order mark left by decoding is dropped,
                            // because LoadXml rejects text before the XML declaration.
                            if (dataXml.Length > 0 && dataXml[0] == 65279)
                                dataXml = dataXml.Substring(1);
                            xmlDocumentToSign.LoadXml(dataXml);
                        }

                        XmlNodeList nodes = xmlDocumentToSign.GetElementsByTagName(nodeSignature);

                        // When no container element exists and a name was given, an empty one is
                        // created beside the element to sign, and nodes is set to a one-item list
                        // holding their common parent. This only makes the lookup loop below run
                        // once.
                        if (nodes.Count == 0 && nodeSignature != "")
                        {
                            XmlElement newNode = xmlDocumentToSign.CreateElement(nodeSignature);
                            var paNode = xmlDocumentToSign.SelectSingleNode("//*[local-name()='" + tagSign + "']").ParentNode;
                            paNode.AppendChild(newNode);
                            nodes = paNode.SelectNodes(".");
                        }
                        XmlNode nodeCVdoan = null;
                        // The first tagSigner under a nodeSignature element anywhere in the
                        // document (the container need not be the root element).
                        foreach (XmlNode node in nodes)
                        {
                            nodeCVdoan = xmlDocumentToSign.SelectSingleNode("//*[local-name()='" + nodeSignature + "']/*[local-name()='" + tagSigner + "']");
                        }

                        // An empty container name means the first tagSigner element anywhere in
                        // the document is used; the indexer gives null when there is none.
                        if (nodeSignature == "")
                        {
                            nodeCVdoan = xmlDocumentToSign.GetElementsByTagName(tagSigner)[0];
                        }

                        // If no signer element was found, one is appended to the container. The
                        // container's own default namespace is used when it declares one, so the
                        // new element does not take an empty namespace inside a namespaced
                        // container.
                        if ((nodeCVdoan == null ? "" : nodeCVdoan.Name) == "")
                        {
                            XmlNode c = xmlDocumentToSign.SelectSingleNode("//*[local-name()='" + nodeSignature + "']");
                            string containerNamespace = c.Attributes["xmlns"]?.Value;
                            XmlElement el = null;
                            if (containerNamespace != null && containerNamespace != "")
                            {
                                el = xmlDocumentToSign.CreateElement(tagSigner, containerNamespace);
                            }
                            else
                            {
                                el = xmlDocumentToSign.CreateElement(tagSigner);
                            }
                            c.AppendChild(el);
                            if (containerNamespace != null && containerNamespace != "")
                            {
                                // An unprefixed XPath name matches only elements with no
                                // namespace, so a prefix bound to the container's namespace is
                                // needed to find the element just appended.
                                var nsmgr = new XmlNamespaceManager(xmlDocumentToSign.NameTable);
                                nsmgr.AddNamespace("ns", containerNamespace);
                                nodeCVdoan = c.SelectSingleNode("ns:" + tagSigner, nsmgr);
                            }
                            else
                            {
                                nodeCVdoan = c.SelectSingleNode(tagSigner);
                            }
                        }

                        // The element to sign is matched by local name alone, so a prefix or
                        // namespace on it does not matter. The first match in document order is
                        // used.
                        XmlNode signtag = xmlDocumentToSign.SelectSingleNode("//*[local-name()='" + tagSign + "']");
                        string ctid = "ID-NODETOSIGN";
                        // An id attribute of any of the four casings is reused. Only when none
                        // exists is Id="ID-NODETOSIGN" added, so the Reference URI can always
                        // point at the element.
                        if (signtag.Attributes["Id"] == null && signtag.Attributes["id"] == null && signtag.Attributes["ID"] == null && signtag.Attributes["iD"] == null)
                        {
                            XmlAttribute att = xmlDocumentToSign.CreateAttribute("Id");
                            att.Value = ctid;
                            signtag.Attributes.Append(att);
                        }
                        else if (signtag.Attributes["Id"] != null)
                        {
                            ctid = signtag.Attributes["Id"].Value;
                        }
                        else if (signtag.Attributes["id"] != null)
                        {
                            ctid = signtag.Attributes["id"].Value;
                        }
                        else if (signtag.Attributes["ID"] != null)
                        {
                            ctid = signtag.Attributes["ID"].Value;
                        }
                        else if (signtag.Attributes["iD"] != null)
                        {
                            ctid = signtag.Attributes["iD"].Value;
                        }
                        // This counts elements having any attribute whose lower-cased local name
                        // is id and whose trimmed value equals ctid. For example, adding
                        // ID-NODETOSIGN when another element already has id="ID-NODETOSIGN" gives
                        // a count of 2, so the signed element is renamed to ID-NODETOSIGN-XML and
                        // the reference stays unambiguous.
                        if (xmlDocumentToSign.SelectNodes("//*[@*[translate(local-name(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='id' and normalize-space(.)='" + ctid + "']]").Count > 1)
                        {
                            if (signtag.Attributes["Id"] != null)
                            {
                                signtag.Attributes["Id"].Value = "ID-NODETOSIGN-XML";
                            }
                            if (signtag.Attributes["id"] != null)
                            {
                                signtag.Attributes["id"].Value = "ID-NODETOSIGN-XML";
                            }
                            if (signtag.Attributes["ID"] != null)
                            {
                                signtag.Attributes["ID"].Value = "ID-NODETOSIGN-XML";
                            }
                            if (signtag.Attributes["iD"] != null)
                            {
                                signtag.Attributes["iD"].Value = "ID-NODETOSIGN-XML";
                            }
                            ctid = "ID-NODETOSIGN-XML";
                        }
                        // create signedxml
                        CustomSignedXml customSignedXml = new CustomSignedXml(xmlDocumentToSign);
                        customSignedXml.SigningKey = privateKey;
                        // The Signature Id joins the signer tag name and the element id. For
                        // example, "Signer" and "ID-NODETOSIGN" give "SignerID-NODETOSIGN". The
                        // same value is reused to name the property object.
                        customSignedXml.Signature.Id = tagSigner + ctid;

                        // Specify a canonicalization method.
                        string Idsign = customSignedXml.Signature.Id.ToString();
                        XmlDsigC14NTransform canonicalizationMethod = new XmlDsigC14NTransform();
                        // Inclusive C14N without comments is used for SignedInfo and, below, for
                        // each reference.
                        customSignedXml.SignedInfo.CanonicalizationMethod = canonicalizationMethod.Algorithm;

                        if (!string.IsNullOrEmpty(alg) && alg == "SHA256")
                        {
                            customSignedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                        }

                        // Set KeyInfo
                        KeyInfo keyInfo = new KeyInfo();
                        // KeyInfo carries the signing certificate and its subject name, so a
                        // verifier can take the public key from the signature itself.
                        KeyInfoX509Data keyInfoData = new KeyInfoX509Data(certSign);
                        keyInfoData.AddSubjectName(certSign.Subject);

                        KeyInfoName keyInfoName = new KeyInfoName();
                        keyInfoName.Value = "Public key of certificate";

                        keyInfo.AddClause(keyInfoData);
                        customSignedXml.KeyInfo = keyInfo;

                        // The SigningTime object must be added before the references are digested,
                        // because its id is the target of the second reference.
                        AddXAdESPropertiesTT78(xmlDocumentToSign, customSignedXml, certSign, signingTimeText, Idsign);

                        // There are two references: the element to sign and the
                        // SignatureProperties object. Both are resolved through
                        // CustomSignedXml.GetIdElement. The object id here matches the DataObject
                        // Id set in AddXAdESPropertiesTT78.
                        string[] arrId = { ctid, "Object" + Idsign };


                        foreach (string id in arrId)
                        {
                            // Create a reference to be signed.
                            Reference reference = new Reference();
                            reference.Uri = "#" + id;
                            // With SHA256 the digests use xmlenc#sha256. Otherwise the Reference
                            // keeps its default digest method.
                            if (!string.IsNullOrEmpty(alg) && alg == "SHA256")
                            {
                                reference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                            }

                            reference.AddTransform(new XmlDsigC14NTransform());

                            // add the reference to the SignedXml object.
                            customSignedXml.AddReference(reference);

                        }

                        // compute the signature.
                        customSignedXml.ComputeSignature();

                        XmlElement xmlDigitalSignature = customSignedXml.GetXml();

                        // The Signature element is appended inside the signer element, after
                        // signing, so that it does not change the content that was digested in the
                        // signed element.
                        nodeCVdoan.AppendChild(xmlDigitalSignature);
                        string base64String = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlDocumentToSign.OuterXml));
                        _logger.Info("SIGNED");
                        return base64String;
                    }
                    catch (Exception ex)
                    {
                        // Any failure while loading, finding nodes or signing, for example a
                        // missing tagSign element giving a null reference, lands here and leaves
                        // the method returning null.
                        message = "Lỗi trong quá trình ký. Vui lòng thử lại: " + ex.Message;
                        _logger.Error("Sign  XML error: " + ex);
                    }


                }
                else if (certificateStatus == CertificateStatus.Expired)
                {
                    message = "Chứng thư số đã hết hạn";
                }
                else if (certificateStatus == CertificateStatus.Revoked)
                {
                    message = "Chứng thư số đã bị thu hồi";
                }
                else if (certificateStatus == CertificateStatus.CRLDistributionPointNotFound)
                {
                    message = "Không kiểm tra được tình trạng thu hồi chứng thư số";
                }
                else if (certificateStatus == CertificateStatus.CRLNotFound)
                {
                    message = "Không tìm thấy thông tin kiểm tra trạng thái thu hồi chứng thư số";
                }
                // Statuses not matched above return null with message left as the caller passed
                // it.
                return null;
            }
            return null;

        }



        /// <summary>
        /// Ids are looked up as Id, then id, then ID, and last as any attribute with one of those
        /// local names or iD in any namespace. The first match in document order wins.
        /// </summary>
        private class CustomSignedXml : SignedXml
        {
            XmlDocument _document;
            public CustomSignedXml(XmlDocument document) : base(document)
            {
                _document = document;
            }
            /// <summary>
            /// SignedXml calls this to turn a "#id" Reference URI into an element. The base version
            /// looks only at certain attribute names, while this one also accepts id attributes of
            /// other casings.
            /// </summary>
            public override System.Xml.XmlElement GetIdElement(System.Xml.XmlDocument document, string idValue)
            {
                XmlElement result = null;

                result = document.SelectSingleNode("//*[@Id='" + idValue + "']") as XmlElement;
                if (result != null) return result;

                result = document.SelectSingleNode("//*[@id='" + idValue + "']") as XmlElement;
                if (result != null) return result;

                result = document.SelectSingleNode("//*[@ID='" + idValue + "']") as XmlElement;
                if (result != null) return result;
                // The manager has no prefixes; the query uses local-name(), so prefixed or
                // namespaced id attributes are also matched.
                XmlNamespaceManager nsManager = new XmlNamespaceManager(document.NameTable);
                result = document.SelectSingleNode("//*[@*[local-name()='Id' or local-name()='id' or local-name()='ID' or local-name()='iD']='" + idValue + "']", nsManager) as XmlElement;
                return result;
            }
        }

        /// <summary>
        /// Builds SignatureProperties holding one SignatureProperty that targets the signature id,
        /// with a SigningTime child. It wraps them in a DataObject with id "Object" + tagId and
        /// adds that to the signature.
        /// </summary>
        private static void AddXAdESPropertiesTT78(XmlDocument document, SignedXml xadesSignedXml, System.Security.Cryptography.X509Certificates.X509Certificate2 signingCertificate, string signDate, string tagId)
        {
            // XAdES
            // Object
            XmlElement objectElement = document.CreateElement("Object", "http://www.w3.org/2000/09/xmldsig#");
            // The property elements are created with no namespace, so they are not placed in the
            // XML-DSig namespace.
            XmlElement signaturePropertiesElement = document.CreateElement("", "SignatureProperties", "");

            objectElement.AppendChild(signaturePropertiesElement);
            // QualifyingProperties
            XmlElement signaturePropertyElement = document.CreateElement("", "SignatureProperty", "");
            signaturePropertyElement.SetAttribute("Target", "#" + tagId);
            signaturePropertyElement.SetAttribute("Id", "SignatureProperty-" + tagId);



            signaturePropertiesElement.AppendChild(signaturePropertyElement);

            //add time sig
            XmlElement signTimeElement = document.CreateElement("", "SigningTime", "");
            if (string.IsNullOrWhiteSpace(signDate))
            {
                // With no sign-time text given, the current UTC time is written to the second,
                // with no offset suffix.
                signTimeElement.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") ?? "";
            }
            else
            {
                signTimeElement.InnerText = signDate;
            }
            signaturePropertyElement.AppendChild(signTimeElement);

            System.Security.Cryptography.Xml.DataObject dataObject = new System.Security.Cryptography.Xml.DataObject();
            // DataObject.Data takes a node list, so SelectNodes(".") wraps the single
            // SignatureProperties element. The Object element created above is not passed on.
            dataObject.Data = signaturePropertiesElement.SelectNodes(".");
            dataObject.Id = "Object" + tagId;
            xadesSignedXml.AddObject(dataObject);
        }
    }
}
