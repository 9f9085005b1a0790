/*
 * Single-method callback contract with no arguments and no result.
 */
namespace ValroTo.Utils
{
	public interface ThreadDelegate
	{
		void execute();
	}
}
