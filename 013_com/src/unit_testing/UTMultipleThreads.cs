/*
 * Holds RunTest, which has an empty body and performs no work.
 */
using com.evvirio.prosigner.logger.common;
using com.evvirio.prosigner.logger.log4net;

namespace com.evvirio.prosigner.logger.unit_testing
{
    public class UTMultipleThreads
    {
        public void RunTest()
        {

        }
    }
}
