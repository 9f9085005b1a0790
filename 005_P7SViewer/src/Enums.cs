/// <summary>
/// Status codes for certificate checks by local time, OCSP or CRL, and the chosen verification
/// method.
/// </summary>
public enum DigitalCertificateStatus
{
    NotTimeValid = 0,
    TimeValid = 1,
    OCSPRevoked = 2,
    OCSPValid = 3,
    OCSPUnknown = 4,
    OCSPError = 5,
    OCSPNotFound = 6,
    CRLRevoked = 7,
    CRLNotFound = 8,
    CRLError = 9,
    CRLValid = 10
}

public enum VerificationType
{
    LocalTime = 0,
    OCSP = 1,
    CRL = 2
}
