/*
 * Local or server signing; LOCAL_SIGN is 0, the default value.
 */
namespace com.evvirio.prosigner.api.utils
{
    public enum OPERATION_MODE
    {
        LOCAL_SIGN, SERVER_SIGN
    }
}
