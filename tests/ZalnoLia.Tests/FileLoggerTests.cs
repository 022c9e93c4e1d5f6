using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalnoLia.Tests
{
    public class FileLoggerTests
    {
        [Fact]
        public void LinesAppendedByEachLevelAreReadBackWithAMultiLineErrorJoinedToItsEntry()
        {
            string path = Path.Combine(Path.GetTempPath(), "zalnolia-" + Guid.NewGuid().ToString("N") + ".log");
            DefaultFileLogger logger = DefaultFileLogger.Create(path);
            logger.LogMessage("started");
            logger.LogWarning("low disk");
            logger.LogError("broken\n   at Caller()");
            logger.LogMessage("after");

            DefaultFileLogger reader = DefaultFileLogger.Create(path);
            reader.ReloadLogs();
            File.Delete(path);

            Assert.Equal(new[] { "message started", "warning low disk", "error broken   at Caller()", "message after" }, reader.LogLines.Select(x => $"{x.CLevel} {x.Content}"));
        }
    }
}
