/*
 * Contract for a parameter value returned as an untyped object.
 */
namespace ValroTo.Utils
{
    
    public interface IParamValue
    {
        object GetValue();
    }
}
