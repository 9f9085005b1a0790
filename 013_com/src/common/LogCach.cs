/*
 * Concrete cache; its storage and lookup all come from ALogCach.
 */
namespace com.evvirio.prosigner.logger.common
{
    public class LogCach: ALogCach
    {
    }
}
