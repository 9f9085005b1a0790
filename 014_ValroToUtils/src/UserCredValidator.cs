/*
 * Contract for a credential check that reports its outcome as an int.
 */
namespace ValroTo.Utils
{
    public interface UserCredValidator
    {
        int ValidateCred();
    }
}
