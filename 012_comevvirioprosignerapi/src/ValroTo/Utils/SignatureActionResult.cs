namespace ValroTo.Utils
{
  /// <summary>
  /// What a local signer gives back: the signed file, when actionRes is SUCCESS.
  /// </summary>
  public class SignatureActionResult
  {
    public byte[] resultBuffer;
    public ACTION_RESULT actionRes;
  }
}
