/*
 * Keyed parameter store whose keys and values come through IParamID and IParamValue.
 */
namespace ValroTo.Utils
{
    
    public interface ISigParams
    {
        void SetParam(IParamID id,IParamValue value, bool overrideExistingValue = true);
        object GetParam(IParamID id);
        void DeleteParam(IParamID id);
        bool IsExist(IParamID id);
    }
}
