/*
 * Contract for a parameter key exposed as a string identifier.
 */
namespace ValroTo.Utils
{
    
    public interface IParamID
    {
        string GetID();
    }
}
