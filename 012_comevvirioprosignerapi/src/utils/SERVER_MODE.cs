/*
 * ACTIVE_STANDBY is 0, so an unset field defaults to it.
 */
namespace com.evvirio.prosigner.api.utils
{
    public enum SERVER_MODE
    {
        ACTIVE_STANDBY, LOAD_BALANCE
    }
}
