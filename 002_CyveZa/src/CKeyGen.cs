/*
 * Turns caller attribute templates into PKCS#11 key templates and generates a key pair on a token.
 * The pair can be returned as XML public-key data, or its public key can be put into a PKCS#10
 * request whose signature the token computes. Each public method gets a Pkcs11SlotUnit from a new
 * CSign for the given CRED_DATA and returns any non-SUCCESS CTResult unchanged. The private
 * GenerateKeyPair is the shared path: build the templates, check the PIN block, get the unit,
 * delete objects under KeyLabel, then generate. GenerateCSR overwrites the caller's
 * credData.KeyLabel with the new private key's label before signing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyveZa.Classes;
using RenvaTec;
using Microsoft.Extensions.Logging;
using Net.Sf.Pkcs11;
using Net.Sf.Pkcs11.Objects;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CyveZa {

/// <summary>
/// Generates keys, builds CSRs, and imports or exports keys and certificates on PKCS#11 tokens. Key
/// generation, PKCS#8 export and PKCS#8 import check the PIN block state first and return
/// PIN_BLOCKED without opening the token.
/// </summary>
public class CKeyGen
{
  private readonly ILogger _logger;
  /// <summary>
  /// Only key generation and the PKCS#8 export and import consult this monitor; DeleteObjects and
  /// ImportCertificate go straight to the token.
  /// </summary>
  private readonly SlotBlockMonitor _slotBlockMonitor;

  public CKeyGen()
  {
    // NoLogger lets the methods log unconditionally when no logger is supplied.
    this._logger = new NoLogger();
    this._slotBlockMonitor = SlotBlockMonitor.Instance(this._logger);
  }

  public CKeyGen(ILogger logger)
  {
    // The same logger is handed to the block monitor and to every CSign created by this instance.
    this._logger = logger;
    this._slotBlockMonitor = SlotBlockMonitor.Instance(this._logger);
  }

  /// <summary>
  /// Copies only the nullable fields that have a value, so unset attributes keep whatever the
  /// library object starts with. The one exception is Label, which always gets a value.
  /// </summary>
  private static PublicKey GetPublicTemplate(PUB_USER_TEMPLATE userTemplate)
  {
    Guid guid = Guid.NewGuid();
    PublicKey publicTemplate = null;
    switch (userTemplate.KeyType)
    {
      case KeyType.RSA:
        publicTemplate = new RSAPublicKey();
        // Big-endian bytes 01 00 01 give the public exponent 65537. The numeric value of KeySize
        // is written as the modulus length in bits.
        byte[] publicExponent = new byte[3]{ 1, 0, 1 };
        ((RSAPublicKey) publicTemplate).PublicExponent.Value = publicExponent;
        ((RSAPublicKey) publicTemplate).ModulusBits.Value = (uint) userTemplate.KeySize;
        break;
      case KeyType.ECC:
        publicTemplate = new ECCPublicKey();
        X962Parameters x962Parameters = null;
        // Picks the named curve from the size: 224, 256 or 384 map to secp224r1, secp256r1 or
        // secp384r1.
        switch (userTemplate.KeySize)
        {
          case KeySize.KEY_ECC_224:
            x962Parameters = new X962Parameters(SecObjectIdentifiers.SecP224r1);
            break;
          case KeySize.KEY_ECC_256:
            x962Parameters = new X962Parameters(SecObjectIdentifiers.SecP256r1);
            break;
          case KeySize.KEY_ECC_384:
            x962Parameters = new X962Parameters(SecObjectIdentifiers.SecP384r1);
            break;
        }
        ((ECCPublicKey) publicTemplate).Params.Value = x962Parameters?.GetDerEncoded();
        break;
    }
    if (userTemplate.Token.HasValue)
      publicTemplate.Token.Value = userTemplate.Token.Value;
    if (userTemplate.Private.HasValue)
      publicTemplate.Private.Value = userTemplate.Private.Value;
    if (userTemplate.Verify.HasValue)
      publicTemplate.Verify.Value = userTemplate.Verify.Value;
    if (userTemplate.Derive.HasValue)
      publicTemplate.Derive.Value = userTemplate.Derive.Value;
    // An unlabeled key gets a fresh GUID string as its label, in the 36-character hyphenated form.
    if (userTemplate.Label != null)
      publicTemplate.Label.Value = userTemplate.Label.ToCharArray();
    else
      publicTemplate.Label.Value = guid.ToString().ToCharArray();
    if (userTemplate.Encrypt.HasValue)
      publicTemplate.Encrypt.Value = userTemplate.Encrypt.Value;
    if (userTemplate.Wrap.HasValue)
      publicTemplate.Wrap.Value = userTemplate.Wrap.Value;
    if (userTemplate.VerifyRecover.HasValue)
      publicTemplate.VerifyRecover.Value = userTemplate.VerifyRecover.Value;
    if (userTemplate.Local.HasValue)
      publicTemplate.Local.Value = userTemplate.Local.Value;
    if (userTemplate.Subject != null)
      publicTemplate.Subject.Value = userTemplate.Subject;
    if (userTemplate.Id != null)
      publicTemplate.Id.Value = userTemplate.Id;
    if (userTemplate.Modifiable.HasValue)
      publicTemplate.Modifiable.Value = userTemplate.Modifiable.Value;
    return publicTemplate;
  }

  /// <summary>
  /// Follows the same optional-copy pattern as the public template. It draws its own GUID, so an
  /// unlabeled public template and an unlabeled private template end up with different labels.
  /// </summary>
  private static PrivateKey GetPrivateTemplate(PRV_USER_TEMPLATE userTemplate)
  {
    Guid guid = Guid.NewGuid();
    PrivateKey privateTemplate = new PrivateKey();
    if (userTemplate.Sensitive.HasValue)
      privateTemplate.Sensitive.Value = userTemplate.Sensitive.Value;
    if (userTemplate.Token.HasValue)
      privateTemplate.Token.Value = userTemplate.Token.Value;
    if (userTemplate.Private.HasValue)
      privateTemplate.Private.Value = userTemplate.Private.Value;
    if (userTemplate.Sign.HasValue)
      privateTemplate.Sign.Value = userTemplate.Sign.Value;
    if (userTemplate.Derive.HasValue)
      privateTemplate.Derive.Value = userTemplate.Derive.Value;
    if (userTemplate.Label != null)
      privateTemplate.Label.Value = userTemplate.Label.ToCharArray();
    else
      privateTemplate.Label.Value = guid.ToString().ToCharArray();
    if (userTemplate.Subject != null)
      privateTemplate.Subject.Value = userTemplate.Subject;
    if (userTemplate.Id != null)
      privateTemplate.Id.Value = userTemplate.Id;
    if (userTemplate.Decrypt.HasValue)
      privateTemplate.Decrypt.Value = userTemplate.Decrypt.Value;
    if (userTemplate.SignRecover.HasValue)
      privateTemplate.SignRecover.Value = userTemplate.SignRecover.Value;
    if (userTemplate.Extractable.HasValue)
      privateTemplate.Extractable.Value = userTemplate.Extractable.Value;
    if (userTemplate.UnWrap.HasValue)
      privateTemplate.UnWrap.Value = userTemplate.UnWrap.Value;
    if (userTemplate.Local.HasValue)
      privateTemplate.Local.Value = userTemplate.Local.Value;
    if (userTemplate.NeverExtractable.HasValue)
      privateTemplate.NeverExtractable.Value = userTemplate.NeverExtractable.Value;
    if (userTemplate.AlwaysSensitive.HasValue)
      privateTemplate.AlwaysSensitive.Value = userTemplate.AlwaysSensitive.Value;
    if (userTemplate.Modifiable.HasValue)
      privateTemplate.Modifiable.Value = userTemplate.Modifiable.Value;
    return privateTemplate;
  }

  /// <summary>
  /// Both templates are built before the PIN check, but the token is reached only after that check
  /// passes. On any early return, signingUnit and keyPair stay null.
  /// </summary>
  private CTResult GenerateKeyPair(
    PUB_USER_TEMPLATE pubUserTemplate,
    PRV_USER_TEMPLATE prvUserTemplate,
    CRED_DATA credData,
    out Pkcs11SlotUnit signingUnit,
    out KeyPair keyPair)
  {
    signingUnit = null;
    keyPair = null;
    PublicKey publicTemplate = CKeyGen.GetPublicTemplate(pubUserTemplate);
    PrivateKey privateTemplate = CKeyGen.GetPrivateTemplate(prvUserTemplate);
    if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID)
      this._logger.LogDebug("Generating CSR, certId: {certId}, slotID: {slotId}", credData.CertId, credData.Slot);
    else if (credData.SlotFind == SLOT_FIND_BY.LABEL)
      this._logger.LogDebug("Generating CSR, certId: {certId}, token label: {tokenLabel}", credData.CertId, credData.Label);
    // A blocked PIN ends the call here, before CSign opens any session.
    if (this._slotBlockMonitor.IsPinBlocked(credData))
      return CTResult.PIN_BLOCKED;
    this._logger.LogDebug("PIN is not blocked, certId: {certId}", credData.CertId);
    CTResult result;
    (result, signingUnit) = new CSign(this._logger).GetPkcs11Unit(credData);
    if (result != CTResult.SUCCESS)
      return result;
    this._logger.LogDebug("Generating keypair, certId: {certId}", credData.CertId);
    // Removes objects already stored under credData.KeyLabel so that a repeated generation does
    // not leave stale objects with that label. The result of the delete is not checked.
    signingUnit.DeleteObjects(credData.KeyLabel);
    return signingUnit.GenerateKeyPair(publicTemplate, privateTemplate, out keyPair);
  }

  /// <summary>
  /// Deletes without the PIN-block check used by the generation, export and import paths.
  /// </summary>
  public CTResult DeleteObjects(CRED_DATA credData)
  {
    (CTResult result, Pkcs11SlotUnit signingUnit) = new CSign(this._logger).GetPkcs11Unit(credData);
    return result != CTResult.SUCCESS ? result : signingUnit.DeleteObjects(credData.KeyLabel);
  }

  /// <summary>
  /// Generates a key pair, builds an unsigned PKCS#10 request around its public key, has the token
  /// sign the SHA-256 hash, and returns the DER as Base64. On any failure base64EncodedCSR stays
  /// empty.
  /// </summary>
  public CTResult GenerateCSR(
    PUB_USER_TEMPLATE pubUserTemplate,
    PRV_USER_TEMPLATE prvUserTemplate,
    CRED_DATA credData,
    CSR_DATA csrData,
    out string base64EncodedCSR)
  {
    base64EncodedCSR = string.Empty;
    CTResult resultCode = this.GenerateKeyPair(pubUserTemplate, prvUserTemplate, credData, out Pkcs11SlotUnit signingUnit, out KeyPair keyPair);
    if (resultCode != CTResult.SUCCESS)
      return resultCode;
    // Signing below looks up the key by credData.KeyLabel, so it must now name the new private
    // key, whose label may have been generated.
    credData.KeyLabel = new string(keyPair.PrivateKey.Label.Value);
    AsymmetricKeyParameter pubKeyAlg = null;
    string sigAlg = "";
    // Rebuilds the token's public key as a BouncyCastle key so it can go into the request and the
    // SubjectKeyIdentifier.
    switch (keyPair.PublicKey)
    {
      case RSAPublicKey rsaPublicKey:
        byte[] modulus = rsaPublicKey.Modulus.Value;
        byte[] exponent = rsaPublicKey.PublicExponent.Value;
        // Sign value 1 reads the modulus and exponent bytes as unsigned big-endian integers.
        pubKeyAlg = new RsaKeyParameters(false, new Org.BouncyCastle.Math.BigInteger(1, modulus), new Org.BouncyCastle.Math.BigInteger(1, exponent));
        sigAlg = PkcsObjectIdentifiers.Sha256WithRsaEncryption.Id;
        break;
      case ECCPublicKey eccPublicKey:
        // The EC_POINT attribute holds the point wrapped in a DER OCTET STRING, so the octets are
        // unwrapped here. The curve is read only as a named-curve OID.
        DerOctetString ecPoint = Asn1Object.FromByteArray(eccPublicKey.EcPoint.Value) as DerOctetString;
        X962Parameters ecParameters = X962Parameters.GetInstance(Asn1Object.FromByteArray(eccPublicKey.Params.Value));
        DerObjectIdentifier curveOid = ecParameters.Parameters as DerObjectIdentifier;
        // Builds SubjectPublicKeyInfo by hand as SEQUENCE { SEQUENCE { id-ecPublicKey, curve OID
        // }, BIT STRING point }, then parses it back into a key.
        byte[] publicKeyInfo = new DerSequence(new Asn1Encodable[2]
        {
          new DerSequence(new Asn1Encodable[2]
          {
            X9ObjectIdentifiers.IdECPublicKey,
            curveOid
          }),
          new DerBitString(ecPoint.GetOctets())
        }).GetDerEncoded();
        pubKeyAlg = PublicKeyFactory.CreateKey(publicKeyInfo);
        sigAlg = X9ObjectIdentifiers.ECDsaWithSha256.Id;
        break;
    }
    X509ExtensionsGenerator extensionsGenerator = new X509ExtensionsGenerator();
    if (csrData.EnableKUExtension)
      extensionsGenerator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(csrData.KUValue));
    if (csrData.EnableEKUExtension)
    {
      // Each EKUValue entry must be a dotted OID string, or the DerObjectIdentifier constructor
      // throws.
      DerObjectIdentifier[] ekuOids = csrData.EKUValue.Select(v => new DerObjectIdentifier(v)).ToArray();
      extensionsGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(ekuOids));
    }
    if (csrData.EnableSANExtension)
    {
      List<GeneralName> generalNameList = new List<GeneralName>();
      if (!string.IsNullOrEmpty(csrData.SANRfc822))
        generalNameList.Add(new GeneralName(GeneralName.Rfc822Name, csrData.SANRfc822));
      if (!string.IsNullOrEmpty(csrData.SANOtherName))
      {
        // Builds an otherName: the fixed type OID, then the value as a UTF8String under explicit
        // tag [0].
        DerSequence otherName = new DerSequence(new Asn1Encodable[2]
        {
          new DerObjectIdentifier("1.3.6.1.4.1.311.20.2.3"),
          new DerTaggedObject(0, new DerUtf8String(csrData.SANOtherName))
        });
        generalNameList.Add(new GeneralName(GeneralName.OtherName, otherName));
      }
      if (csrData.SANDirectoryAddress != null)
        generalNameList.Add(new GeneralName(GeneralName.DirectoryName, X509Name.GetInstance(csrData.SANDirectoryAddress)));
      // Only the name types whose fields are set are included. With SAN enabled and all three
      // fields empty, the extension holds an empty sequence.
      GeneralNames san = GeneralNames.GetInstance(new DerSequence(generalNameList.ToArray()));
      extensionsGenerator.AddExtension(X509Extensions.SubjectAlternativeName, false, san);
    }
    SubjectPublicKeyInfo info = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pubKeyAlg);
    // The identifier is a SHA-1 hash of the public key bits. It and the QC statement below are
    // added whatever the csrData flags say.
    SubjectKeyIdentifier subjectKeyIdentifier = SubjectKeyIdentifier.CreateSha1KeyIdentifier(info);
    extensionsGenerator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, subjectKeyIdentifier);
    // Adds a QCStatements extension with a single statement, QcSSCD, which has no statement info.
    DerSequence extension = new DerSequence(new DerSequence(EtsiQCObjectIdentifiers.IdEtsiQcsQcSscd));
    extensionsGenerator.AddExtension(X509Extensions.QCStatements, false, extension);
    // All extensions travel inside one PKCS#9 extensionRequest attribute.
    AttributePkcs attribute = new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensionsGenerator.Generate()));
    // EncodedDN must be a DER-encoded Name. The request is created unsigned so that the private
    // key never leaves the token.
    Pkcs10CertificationRequestDelaySigned certificationRequestDelaySigned = new Pkcs10CertificationRequestDelaySigned(sigAlg, X509Name.GetInstance(Asn1Object.FromByteArray(csrData.EncodedDN)), pubKeyAlg, new DerSet(attribute));
    // The hash covers the to-be-signed request info. Both branches pass SHA256 as the digest,
    // matching the sigAlg chosen above.
    byte[] hash = certificationRequestDelaySigned.GetDataToSign().ComputeHash(CTDigestAlg.SHA256);
    // Switches on the template's KeyType rather than on the generated key object, so the two must
    // agree.
    switch (pubUserTemplate.KeyType)
    {
      case KeyType.RSA:
        byte[] rsaModulus = null;
        if (keyPair.PublicKey is RSAPublicKey publicKey)
          rsaModulus = publicKey.Modulus.Value;
        CTResult rsaResult;
        byte[] rsaSignature;
        (rsaResult, rsaSignature) = signingUnit.SignHashRaw(hash, rsaModulus, credData.KeyLabel, new SIGN_DATA()
        {
          DigestAlg = CTDigestAlg.SHA256,
          RsaSigMode = RsaSigMode.PKCS1
        }, true);
        if (rsaResult != CTResult.SUCCESS)
          return rsaResult;
        certificationRequestDelaySigned.SignRequest(new DerBitString(rsaSignature));
        certificationRequestDelaySigned.Verify();
        break;
      case KeyType.ECC:
        CTResult eccResult;
        byte[] eccSignature;
        (eccResult, eccSignature) = signingUnit.SignHashRaw(hash, null, credData.KeyLabel, new SIGN_DATA()
        {
          DigestAlg = CTDigestAlg.SHA256,
          RsaSigMode = RsaSigMode.NONE
        }, true);
        if (eccResult != CTResult.SUCCESS)
          return eccResult;
        // The token's ECDSA signature bytes must already be a DER SEQUENCE of r and s. They are
        // parsed and re-encoded into the signature BIT STRING.
        certificationRequestDelaySigned.SignRequest(new DerBitString(Asn1Object.FromByteArray(eccSignature)));
        break;
    }
    byte[] derEncoded = certificationRequestDelaySigned.GetDerEncoded();
    // Plain Base64 of the DER, without PEM header or footer lines.
    base64EncodedCSR = Convert.ToBase64String(derEncoded);
    return CTResult.SUCCESS;
  }

  /// <summary>
  /// Runs the shared generation path and discards the signing unit, returning only the public key
  /// serialized as XML.
  /// </summary>
  public CTResult GenerateKeyPair(
    PUB_USER_TEMPLATE pubUserTemplate,
    PRV_USER_TEMPLATE prvUserTemplate,
    CRED_DATA credData,
    out string exportedPubKey)
  {
    exportedPubKey = string.Empty;
    CTResult resultCode = this.GenerateKeyPair(pubUserTemplate, prvUserTemplate, credData, out Pkcs11SlotUnit _, out KeyPair keyPair);
    if (resultCode != CTResult.SUCCESS)
      return resultCode;
    if (pubUserTemplate.KeyType == KeyType.RSA)
    {
      // Modulus and Exponent hold Base64 of each attribute's Encode() output inside an RSAKeyValue
      // element.
      XDocument xdocument = new XDocument(new XElement("RSAKeyValue", new XElement("Modulus", Convert.ToBase64String(((RSAPublicKey) keyPair.PublicKey).Modulus.Encode())), new XElement("Exponent", Convert.ToBase64String(((RSAPublicKey) keyPair.PublicKey).PublicExponent.Encode()))));
      exportedPubKey = xdocument.ToString(SaveOptions.DisableFormatting);
    }
    else
    {
      // Every key type other than RSA is handled as ECC here, so a different type fails at this
      // cast.
      ECCPublicKey publicKey = (ECCPublicKey) keyPair.PublicKey;
      X962Parameters ecParameters = X962Parameters.GetInstance(Asn1Object.FromByteArray(publicKey.Params.Value));
      string curveOid = (ecParameters.Parameters as DerObjectIdentifier).Id;
      // Curve parameters are looked up by the named-curve OID so the raw EC point can be decoded
      // into affine coordinates.
      X9ECParameters curveParameters = SecNamedCurves.GetByOid(ecParameters.Parameters as DerObjectIdentifier);
      byte[] octets = ((DerOctetString) Asn1Object.FromByteArray(publicKey.EcPoint.Value)).GetOctets();
      ECPoint curvePoint = curveParameters.Curve.DecodePoint(octets);
      // Coordinates are written as decimal integer strings, not Base64.
      string x = curvePoint.XCoord.ToBigInteger().ToString();
      string y = curvePoint.YCoord.ToBigInteger().ToString();
      string xmldsigMore = "http://www.w3.org/2001/04/xmldsig-more#";
      // Builds an ECDSAKeyValue element in the xmldsig-more namespace: the curve appears as a URN
      // such as urn:oid:1.2.840.10045.3.1.7 for P-256, and X and Y each appear as a Value
      // attribute typed PrimeFieldElemType.
      XDocument xdocument = new XDocument(new XElement(XName.Get("ECDSAKeyValue", xmldsigMore), new XElement(XName.Get("DomainParameters", xmldsigMore), new XElement(XName.Get("NamedCurve", xmldsigMore), new XAttribute("URN", "urn:oid:" + curveOid))), new XElement(XName.Get("PublicKey", xmldsigMore), new XElement(XName.Get("X", xmldsigMore), new XAttribute("Value", x), new XAttribute(XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance"), "PrimeFieldElemType")), new XElement(XName.Get("Y", xmldsigMore), new XAttribute("Value", y), new XAttribute(XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance"), "PrimeFieldElemType")))));
      exportedPubKey = xdocument.ToString(SaveOptions.DisableFormatting);
    }
    return CTResult.SUCCESS;
  }

  /// <summary>
  /// Returns null data together with any code other than SUCCESS.
  /// </summary>
  public (CTResult resultCode, string pkcs8) ExportKeyPairPKCS8(
    CRED_DATA credData,
    string password)
  {
    if (this._slotBlockMonitor.IsPinBlocked(credData))
      return (CTResult.PIN_BLOCKED, null);
    this._logger?.LogDebug("PIN is not blocked, certId: {certId}", credData.CertId);
    (CTResult result, Pkcs11SlotUnit signingUnit) = new CSign(this._logger).GetPkcs11Unit(credData);
    // After the PIN check and the unit lookup, the token call's tuple is returned unchanged.
    return result != CTResult.SUCCESS ? (result, null) : signingUnit.ExportKeyPairPKCS8(credData.KeyLabel, password);
  }

  public CTResult ImportKeyPairPKCS8(CRED_DATA credData, string password, string pkcs8)
  {
    if (this._slotBlockMonitor.IsPinBlocked(credData))
      return CTResult.PIN_BLOCKED;
    this._logger?.LogDebug("PIN is not blocked, certId: {certId}", credData.CertId);
    CSign csign = new CSign(this._logger);
    // This is the only path that reloads the module on its CSign before asking it for the unit.
    csign.ReloadModule(credData);
    (CTResult result, Pkcs11SlotUnit signingUnit) = csign.GetPkcs11Unit(credData);
    if (result != CTResult.SUCCESS)
      return result;
    return signingUnit.ImportKeyPairPKCS8(pkcs8, credData.KeyLabel, password);
  }

  public CTResult ImportCertificate(CRED_DATA credData, CERT_DATA certData)
  {
    (CTResult result, Pkcs11SlotUnit signingUnit) = new CSign(this._logger).GetPkcs11Unit(credData);
    if (result != CTResult.SUCCESS)
      return result;
    // The certificate is stored against credData.KeyLabel, with no PIN-block check.
    return signingUnit.ImportCertificate(certData, credData.KeyLabel);
  }
}
}
