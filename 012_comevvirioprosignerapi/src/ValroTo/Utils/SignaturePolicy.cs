namespace ValroTo.Utils
{
  /// <summary>
  /// A policy id is a sum of SIG_POLICY_FEATURE_IDENTIFIER bits, e.g. PADES_LT_LEVEL (13) =
  /// DIGITAL_SIGNATURE | EMBED_CRL | EMBED_TIMESTAMP.
  /// </summary>
  public class SignaturePolicy
  {
    private readonly SIG_POLICY_IDENTIFIER mPolicy;

    public SignaturePolicy(SIG_POLICY_IDENTIFIER policy)
    {
      mPolicy = policy;
    }

    public bool IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER feature)
    {
      return ((int)mPolicy & (int)feature) != 0;
    }
  }
}
