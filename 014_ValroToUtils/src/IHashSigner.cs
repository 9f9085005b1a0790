/*
 * Adds signing of a precomputed digest, reporting a status and output bytes.
 */
namespace ValroTo.Utils
{
	public interface IHashSigner : ISigner
	{
		ACTION_RESULT SignHash(byte[] digestInfo, out byte[] resBuff);
	}
}
