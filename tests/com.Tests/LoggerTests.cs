/*
 * Drives the logging library end to end. Each test initialises the shared logger manager with its
 * own log id and level, writes through the returned logger, then reads the .log file back from a
 * per-instance temp folder. xUnit creates a new instance per test, so the constructor makes that
 * folder and Dispose deletes it each time.
 */
using System;
using System.IO;
using System.Linq;
using com.evvirio.prosigner.logger.common;
using com.evvirio.prosigner.logger.csv;
using ValroTo.Logger.syslog;
using Xunit;

namespace com.Tests
{
    public class LoggerTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));

        public LoggerTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        string[] Lines(string id) => File.ReadAllLines(Path.Combine(_dir, id + ".log"));

        [Fact]
        public void InitAgainAndEveryWriteGoToTheFileOnce()
        {
            LoggerManager.Init("text", _dir, LOG_LEVEL.DEBUG);
            LoggerManager.Instance().GetLogger().ToLog("before");
            LoggerManager.Init("text", _dir, LOG_LEVEL.DEBUG);
            ILogger log = LoggerManager.Instance().GetLogger();
            log.ToLog("info line");
            log.ToLog(LOG_MESSAGE_ID.SIGN, "signed", LOG_LEVEL.WARN);
            log.LogDebug("debug line");
            log.LogError("error line");
            log.LogInfo("plain info");

            var lines = Lines("text");
            // Both Init calls are expected to append to the same file, each writing its start line
            // once. The earlier "before" line survives the second Init.
            Assert.Equal(2, lines.Count(l => l.EndsWith("New logger started with level: DEBUG")));
            foreach (var text in new[] { "] before", "] info line", "] SIGN=>signed", "debug line", "error line", "] plain info" })
                Assert.Single(lines, l => l.Contains(text));
            // Error lines are expected to carry the caller as Class:Method( ahead of the message.
            Assert.Contains(lines, l => l.Contains("] LoggerTests:InitAgainAndEveryWriteGoToTheFileOnce(") && l.EndsWith(" error line"));
        }

        [Theory]
        [InlineData("Warn", 2)]
        [InlineData("off", 0)]
        public void TheLogLevelSettingFiltersLines(string setting, int written)
        {
            // As the signing-server client reads its logLevel setting.
            var level = (LOG_LEVEL)Enum.Parse(typeof(LOG_LEVEL), setting.ToUpper());
            LoggerManager.Init("level" + setting, _dir, level);
            ILogger log = LoggerManager.Instance().GetLogger();
            log.ToLog("fatal", LOG_LEVEL.FATAL);
            log.LogError("error");
            log.LogInfo("info");
            log.LogDebug("debug");

            var path = Path.Combine(_dir, "level" + setting + ".log");
            // With OFF the file may never be created, so a missing file counts as no lines. WARN
            // keeps only the fatal and error lines, and the start line is left out of the count.
            var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            Assert.Equal(written, lines.Count(l => !l.Contains("New logger started")));
        }

        [Fact]
        public void CsvLogIsReadBackFromAPosition()
        {
            LoggerManager.Init("ps-api", _dir, LOG_LEVEL.WARN);
            ILogger csv = LoggerManager.Instance().GetLogger("signlog", 1);
            csv.ToLog(LOG_MESSAGE_ID.SIGN_SUCCESS, "a.pdf", LOG_LEVEL.WARN);
            csv.ToLog(LOG_MESSAGE_ID.SIGN_SUCCESS, "b.pdf, page 2", LOG_LEVEL.WARN);
            csv.ToLog(LOG_MESSAGE_ID.SIGNATURE_FAILD, "c.pdf", LOG_LEVEL.ERROR);
            csv.ToLog("d.pdf", LOG_LEVEL.ERROR);

            var records = new CSVLogConsumer(Path.Combine(_dir, "signlog.log"), 2).Read(1);

            // Records are numbered from 0. So reading from 1 with the consumer's 2 gives b.pdf (1)
            // and c.pdf (2) but not d.pdf (3). The comma inside b.pdf's message survives the CSV
            // round trip.
            Assert.Equal(new ulong[] { 1, 2 }, records.Select(r => r.LogID));
            Assert.Equal("SIGN_SUCCESS=>b.pdf, page 2", records[0].Message);
            Assert.Equal(LOG_TYPE.SIG_SUCCESS, records[0].Type);
            // SIGNATURE_FAILD is expected to map to OTHER.
            Assert.Equal(LOG_TYPE.OTHER, records[1].Type);
            // Without the second argument, reading from 3 returns only d.pdf's record.
            Assert.Single(new CSVLogConsumer(Path.Combine(_dir, "signlog.log")).Read(3));
        }

        [Fact]
        public void SyslogTestWritesItsLine()
        {
            // This fixed path is outside _dir, so Dispose does not remove it.
            var path = Path.Combine(Path.GetTempPath(), "sample_log4net.txt");
            new SyslogManager().Test();
            Assert.EndsWith("INFO  test - SSS", File.ReadAllLines(path).Last());
        }
    }
}
