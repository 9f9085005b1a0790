/*
 * Contract for reading log records back from a start position.
 */
using System.Collections.Generic;

namespace com.evvirio.prosigner.logger.common
{
    public interface ILogConsumer
    {
        List<ILogRecord> Read(ulong startPos);
    }
}
