// Example of 013_com and 014_ValroToUtils: the jobs that the signing-server client (012) does not call.
// Usage: ValroToUtils.Example.exe <log folder>
using System;
using System.Collections.Generic;
using System.Linq;
using com.evvirio.prosigner.logger.common;
using com.evvirio.prosigner.logger.csv;
using ValroTo.Logger.syslog;
using ValroTo.Utils;
using ValroTo.Utils.ErrorCodes;
using Counter = ValroTo.Utils.Diagnostics.PerformanceCounter;

class Program
{
    static void Main(string[] args)
    {
        // Paired with TickEnd under the same name "example"; GetSummary is printed after both.
        Counter.TickStart("example");
        // The logger manager is initialised on the given folder before any logger is requested
        // from it.
        LoggerManager.Init("example", args[0], LOG_LEVEL.DEBUG);
        ILogger signLog = LoggerManager.Instance().GetLogger("signlog", 1);
        signLog.ToLog(LOG_MESSAGE_ID.SIGN_SUCCESS, "contract.pdf", LOG_LEVEL.INFO);
        // Reads signlog.log back from that folder and prints each record it returns.
        foreach (ILogRecord record in new CSVLogConsumer(args[0] + "/signlog.log").Read(0))
            Console.WriteLine(record);
        new SyslogManager().Test();

        Console.WriteLine(ErrorCodeMapper.getInstance().getErrorCode(SPECIFIC_CODES.HSM_IS_DOWN) + " -> " + ErrorCodeMapper.ToAPICode(SPECIFIC_CODES.HSM_IS_DOWN));
        var result = new APIResult(SPECIFIC_CODES.USER_NOT_FOUND, "no such user", "alice");
        // The result string is parsed into ValroTo.Util.APIResult, a class in a different
        // namespace from the one built above.
        Console.WriteLine(result.getResultString() + " -> " + new ValroTo.Util.APIResult(result.getResultString()));
        Console.WriteLine(APIResultHelper.GetGeneralErrorResult("disk full"));

        var cache = new CachedContainer();
        cache.Add("config", new CachedObject("layout", 60));
        // Get reports through its bool whether the key is present and hands the object out.
        Console.WriteLine(cache.PrintContainer() + ", config cached: " + cache.Get("config", out CachedObject config));
        Console.WriteLine("Certificates: " + string.Join(", ", CertificatesStore.GetCertificatesNames()));
        // The message holds a comma, which shows how GetCSV writes such a field.
        Console.Write(new List<LogRecord> { new LogRecord { LogID = 1, Message = "signed, sealed" } }.GetCSV());
        Counter.TickEnd("example");
        Console.WriteLine(Counter.GetSummary());
    }
}
