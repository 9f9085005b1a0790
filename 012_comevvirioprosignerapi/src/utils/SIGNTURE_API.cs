/*
 * Explicit values 1 and 2, so the default 0 matches no member.
 */
namespace com.evvirio.prosigner.api.utils
{
    public enum SIGNTURE_API
    {
        API_1_0 = 1, API_2_0 = 2
    }
}
