/*
 * Writes log entries to a text file, keeps them in memory, and can rebuild the in-memory list by
 * reading the file again. FileLogger is generic over an enum of levels. Its constructor maps three
 * enum values to the message, warning and error roles and takes a formatter and a parser, which
 * must be inverses of each other for ReloadLogs to recover entries. DefaultFileLogger fixes the
 * level enum and supplies that pair as "time: [level] : content".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
namespace ZalnoLia
{
    public class DefaultFileLogger : FileLogger<FileLoggerEventLevel>
    {
        #region static
        /// <summary>
        /// The lazy groups end the time at the first ": [", so colons inside the time string do not
        /// split it. The content takes the rest of the line.
        /// </summary>
        public static readonly Regex DefFileLogRegex = new Regex(@"^(.*?): \[(.*?)\] : (.*?)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
       
        public static string DefalutLogPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + "\\log.txt";
            }
        }
        #endregion
        public DefaultFileLogger(string localfilepath) : base(localfilepath, FileLoggerEventLevel.message, FileLoggerEventLevel.warning, FileLoggerEventLevel.error, LogFormater, LogParser)
        {

        }
        #region static
        public static DefaultFileLogger Create(string localfilepath) => new DefaultFileLogger(localfilepath);
        public static DefaultFileLogger Create() => new DefaultFileLogger(DefalutLogPath);
        public static string LogFormater(FileLogger<FileLoggerEventLevel>.LogLine l) => $"{l.HTime:G}: [{l.CLevel}] : {l.Content}";
        /// <summary>
        /// Returns null for a line that does not fit the pattern. DateTime.Parse and Enum.Parse
        /// throw rather than return null when the matched text is not valid. The time is read with
        /// the current culture, the same one the "G" format wrote it with.
        /// </summary>
        public static FileLogger<FileLoggerEventLevel>.LogLine? LogParser(string s)
        {
            var r = DefFileLogRegex.Match(s);
            if (!r.Success)
                return null;
            return new FileLogger<FileLoggerEventLevel>.LogLine
            {
                HTime = DateTime.Parse(r.Groups[1].Value),
                CLevel = (FileLoggerEventLevel)Enum.Parse(typeof(FileLoggerEventLevel), r.Groups[2].Value),
                Content = r.Groups[3].Value
            };
        }
        #endregion
    }

    public class FileLogger<Level> where Level : Enum
    {
        public List<LogLine> LogLines { get; } = new List<LogLine>();
        private readonly Func<LogLine, string> LogFormater;
        private readonly Func<string, LogLine?> LogParser;
        public string LogFilePath { get; }
        public Level MsgLevel { get; set; }
        public Level WarningLevel { get; set; }
        public Level ErrorLevel { get; set; }

        public FileLogger(string localfilepath, Level msglevel, Level warninglevel, Level errlevel, Func<LogLine, string> formatlog, Func<string, LogLine?> parselog)
        {
            this.LogFilePath = localfilepath;
            this.LogFormater = formatlog;
            this.LogParser = parselog;
            this.MsgLevel = msglevel;
            this.WarningLevel = warninglevel;
            this.ErrorLevel = errlevel;
        }
        /// <summary>
        /// Adds the entry to the in-memory list first, then appends one formatted line ending in
        /// CRLF to the file. File.AppendAllText creates the file if it is absent.
        /// </summary>
        public void Log(Level level, string msg)
        {
            LogLine line = new LogLine
            {
                CLevel = level,
                HTime = DateTime.Now,
                Content = msg
            };
            LogLines.Add(line);
            File.AppendAllText(LogFilePath, LogFormater(line) + "\r\n");
        }
        public void LogMessage(string message) => Log(MsgLevel, message);
        public void LogWarning(string war) => Log(WarningLevel, war);
        public void LogError(string err) => Log(ErrorLevel, err);
        /// <summary>
        /// A stack trace spans several lines, so the file receives one parsable line followed by
        /// continuation lines, which ReloadLogs merges back.
        /// </summary>
        public void LogError(Exception e) => Log(ErrorLevel, e.Message + e.StackTrace);
        /// <summary>
        /// Clears the current list first, so entries held only in memory are dropped. A missing
        /// file leaves the list empty.
        /// </summary>
        public void ReloadLogs()
        {
            LogLines.Clear();
            if (!File.Exists(LogFilePath))
                return;
            foreach (var temp in File.ReadAllLines(LogFilePath))
            {
                var v = LogParser(temp);
                if (v.HasValue)
                {
                    LogLines.Add(v.Value);
                }
                else
                {
                    // A line that does not parse is a continuation, such as a stack trace, and
                    // gets appended to the previous entry, or stands alone when none comes first.
                    var preline = LogLines.LastOrDefault();
                    // Continuation text is joined without a line break. Because LogLine is a
                    // struct, a copy is changed and then swapped in for the last entry.
                    preline.Content += temp;
                    if (LogLines.Count > 0) LogLines.RemoveAt(LogLines.Count - 1);
                    LogLines.Add(preline);
                }
            }
        }
        /// <summary>
        /// A value type, so entries read from LogLines are copies. ToString repeats the default
        /// format.
        /// </summary>
        public struct LogLine
        {
            public DateTime HTime;
            public Level CLevel;
            public string Content;
            public override string ToString() => $"{HTime:G}: [{CLevel}] : {Content}";
        }
    }
}
