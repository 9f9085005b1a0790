namespace ValroTo.Utils
{
	/// <summary>
	/// Base of the signers; each kind of signer adds its own operation (IHashSigner.SignHash).
	/// </summary>
	public interface ISigner
	{
	}
}
