/*
 * Runs the library end to end: one user-agent is parsed, a single line about the result goes into
 * a log file in the temp folder, and a second logger opened on the same path reloads that file and
 * prints its lines.
 */
using System;
using System.IO;
using ZalnoLia;

namespace ZalnoLiaExample
{
    /// <summary>
    /// Parses the user-agent given as the argument (or a phone's), logs what it found, and reads
    /// the log back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string userAgent = args.Length > 0 ? args[0] : "Mozilla/5.0 (Linux; Android 13; SM-S908B) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/112.0.0.0 Mobile Safari/537.36";
            string logPath = Path.Combine(Path.GetTempPath(), "zalnolia-example.log");
            // File.Delete does nothing when the file is absent, so each run starts from an empty
            // log.
            File.Delete(logPath);
            DefaultFileLogger logger = DefaultFileLogger.Create(logPath);

            GarririxBrowser? browser = BrowserParser.Parse(userAgent);
            if (browser == null) logger.LogWarning("no system section in " + userAgent);
            else if (browser.Value.isSpider) logger.LogMessage("crawler " + browser.Value.RobotName);
            else logger.LogMessage($"{browser.Value.BrowserType} on {browser.Value.Platform}, phone {browser.Value.MobileModel ?? "none"}");

            // A second logger on the same path reads back what the first one wrote.
            DefaultFileLogger reader = DefaultFileLogger.Create(logPath);
            reader.ReloadLogs();
            foreach (FileLogger<FileLoggerEventLevel>.LogLine line in reader.LogLines) Console.WriteLine(line);
        }
    }
}
