/*
 * Contract mapping a raw timestamp request buffer to a response buffer.
 */
namespace ValroTo.Utils
{
    public interface ITimeStampProvider
    {
        byte[] GetTimeStamp(byte[] request);
    }
}
