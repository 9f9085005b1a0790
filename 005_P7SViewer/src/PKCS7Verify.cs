/*
 * Reads a CAdES/PKCS#7 signed file or byte array through SignLib's CadesVerify and copies each
 * signature's validity, signer certificate, signing time, hash algorithm and timestamp details
 * into SignatureInfo objects. Both constructors create the verifier and fill the list straight
 * away, so DocumentName and Signatures are ready once construction returns. GetUnsignedDocument
 * builds its own verifier to return the embedded content. CertificateValidation checks a
 * certificate's validity period against the local clock, independently of the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;

using SignLib;
using SignLib.Cades;

public class PKCS7Verify
{
	/// <summary>
	/// Source table for the string that GetSignLibLicense rebuilds and passes to every CadesVerify
	/// constructor.
	/// </summary>
	private static readonly byte[] _SIGNLIB_LIC_ = new byte[] {(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,
                                      (byte)0,(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,(byte)0,
                                      (byte)0,(byte)0,(byte)0,(byte)0};

	private CadesVerify cv;
	/// <summary>
	/// Filled once by BuildSignatureInfos; Signatures hands out this same list, so changes a caller
	/// makes to it are seen here too.
	/// </summary>
	private List<SignatureInfo> signatureInfos;

  /// <summary>
  /// Produces one char per byte of _SIGNLIB_LIC_, giving 20 characters, each byte XORed with the
  /// same constant before the cast.
  /// </summary>
  private static string GetSignLibLicense()
  {
    char[] chrLic = new char[PKCS7Verify._SIGNLIB_LIC_.Length];
    for (int i = 0; i < PKCS7Verify._SIGNLIB_LIC_.Length; i++)
      chrLic[i] = (char)(PKCS7Verify._SIGNLIB_LIC_[i] ^ 90);      
    
    return new string(chrLic);
  }

  public string DocumentName
	{
		get {return cv.DocumentName;}
	}
	
	public List<SignatureInfo> Signatures
	{
		get {return signatureInfos;}
	}

	/// <summary>
	/// The existence check makes a missing path raise FileNotFoundException instead of the generic
	/// exception thrown by the byte overload.
	/// </summary>
	public byte[] GetUnsignedDocument(string signedFile)
	{
		if (!File.Exists(signedFile))
		{
			throw new FileNotFoundException();
		}
		return GetUnsignedDocument(File.ReadAllBytes(signedFile));
	}
	
	/// <summary>
	/// Uses a new verifier rather than cv, so it works on any signed data and needs no constructed
	/// instance state. Any failure is replaced by an Exception with a fixed message, and the
	/// original exception is not kept.
	/// </summary>
	public byte[] GetUnsignedDocument(byte[] signedFile)
	{
		try
		{
			return new CadesVerify(signedFile, GetSignLibLicense()).UnsignedDocument;
		}
		catch
		{
			throw new Exception("Eroare obtinere document original din semnatura.");
		}
	}
	
	/// <summary>
	/// Only this constructor checks the path; the byte[] constructor hands the data straight to
	/// CadesVerify.
	/// </summary>
	public PKCS7Verify(string signedFile)
	{
		if (!File.Exists(signedFile))
		{
			throw new FileNotFoundException();
		}
		
		cv = new CadesVerify(signedFile, GetSignLibLicense());
		
		BuildSignatureInfos();
	}

	public PKCS7Verify(byte[] signedArray)
	{
		cv = new CadesVerify(signedArray, GetSignLibLicense());
				
		BuildSignatureInfos();
	}
	
	/// <summary>
	/// Adds one SignatureInfo per entry in cv.Signatures, in the same order.
	/// </summary>
	private void BuildSignatureInfos()
	{
		signatureInfos = new List<SignatureInfo>();
		
		foreach (CadesSignatureInfo csi in cv.Signatures)
			{
			SignatureInfo si = new SignatureInfo();
			
			//valabilitatea semnaturii
			si.SignatureIsValid = csi.SignatureIsValid;
			//certificatul pentru semnatura
			si.SignatureCertificate = csi.SignatureCertificate; 
			//data semnarii
			si.SignatureTime = csi.SignatureTime;
			//algoritmul hash
			si.HashAlgorithm = csi.HashAlgorithm; 
			//informatii privind marcajul de timp
			si.Timestamping.IsTimeStamped = csi.SignatureIsTimestamped;
			
			// Both conditions are needed: if the flag is set but TimestampInfo is null,
			// IsTimeStamped stays true while the other Timestamping fields keep their defaults,
			// such as null and DateTime.MinValue.
			if ((csi.SignatureIsTimestamped) && (csi.TimestampInfo != null))
			{
				si.Timestamping.SignatureTime = csi.TimestampInfo.SignatureTime;
				si.Timestamping.Certificate = csi.TimestampInfo.TsaCertificate;
				si.Timestamping.HashAlgorithm = csi.TimestampInfo.HashAlgorithm;
				si.Timestamping.Policy = csi.TimestampInfo.Policy;
				si.Timestamping.SerialNumber = csi.TimestampInfo.SerialNumber;
				si.Timestamping.Nonce = csi.TimestampInfo.Nonce;
				si.Timestamping.TSAServerName = csi.TimestampInfo.TsaServerName;
				
				si.Timestamping.Accuracy.Seconds = csi.TimestampInfo.Accuracy.Seconds;
				si.Timestamping.Accuracy.Milliseconds = csi.TimestampInfo.Accuracy.Milliseconds;
				si.Timestamping.Accuracy.Microseconds = csi.TimestampInfo.Accuracy.Microseconds;
			}

			signatureInfos.Add(si);
		}
	}	

}

public class SignatureInfo
{
	/// <summary>
	/// The internal setters mean only code in this assembly fills these values.
	/// </summary>
	public bool SignatureIsValid {get; internal set;}
	public X509Certificate2 SignatureCertificate {get; internal set;}
	public DateTime SignatureTime {get; internal set;}
	public Oid HashAlgorithm {get; internal set;}
   // marcaj de timp
	public TSAInfo Timestamping {get; internal set;}
	/// <summary>
	/// Timestamping is created here so BuildSignatureInfos can set its properties without a null
	/// check.
	/// </summary>
	public SignatureInfo()
	{
		Timestamping = new TSAInfo();
	}
}

public class TSAInfo
{
	public DateTime SignatureTime {get; internal set;}
	public TSAAccuracy Accuracy {get; internal set;}
	public bool IsTimeStamped {get; internal set;}
	public X509Certificate2 Certificate {get; internal set;}
	public Oid HashAlgorithm {get; internal set;}
	public Oid Policy {get; internal set;}
	public String SerialNumber {get; internal set;}
	public String Nonce {get; internal set;}
	public String TSAServerName {get; internal set;}
	
	/// <summary>
	/// Accuracy is created up front for the same reason, so its three parts can be assigned
	/// directly.
	/// </summary>
	public TSAInfo()
	{
		Accuracy = new TSAAccuracy();
	}
}

public class TSAAccuracy
{
	public string Seconds {get; internal set;}
	public string Milliseconds {get; internal set;}
	public string Microseconds {get; internal set;}
}

public class CertificateValidation
{
	public DigitalCertificateStatus VerifyDigitalCertificate(X509Certificate2 certificate, VerificationType verificationType)
	{
		// Only VerificationType.LocalTime checks the dates; any other type returns TimeValid without
		// looking at the certificate. A null certificate ends up as a CryptographicException.
		try
		{
			// Verificare valabilitate in timp
			if (verificationType == VerificationType.LocalTime)
			{
				// For example, a certificate whose NotAfter was yesterday gives a Compare result
				// above 0, so the method returns NotTimeValid.
				if (System.DateTime.Compare(System.DateTime.Now, certificate.NotAfter) > 0)
					return DigitalCertificateStatus.NotTimeValid;

				if (System.DateTime.Compare(System.DateTime.Now, certificate.NotBefore) < 0)
					return DigitalCertificateStatus.NotTimeValid;

				return DigitalCertificateStatus.TimeValid;
			}
			else
				return DigitalCertificateStatus.TimeValid;
		}
		catch (Exception e)
		{
			throw new CryptographicException("Certificate validation error: " + e.Message);
		}
	}
}
