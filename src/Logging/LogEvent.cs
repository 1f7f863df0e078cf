using System;
using System.IO;

namespace Logging
{
    /// <summary>
    /// Appends time-stamped lines at or above Level to the file LogFile.
    /// </summary>
    public class LogEvent
    {
        public static string LogFile { get; set; }
        public static LogLevel Level { get; set; }
        public static LogEvent Log { get; } = new LogEvent();

        public void Debug(string msg) { Write(LogLevel.Debug, msg); }
        public void Info(string msg) { Write(LogLevel.Info, msg); }
        public void Warn(string msg) { Write(LogLevel.Warn, msg); }
        public void Error(string msg) { Write(LogLevel.Error, msg); }
        public void Error(string msg, Exception exception) { Write(LogLevel.Error, msg + " " + exception); }

        private void Write(LogLevel level, string msg)
        {
            // Nothing is written until LogFile is set, and messages below Level are dropped.
            if (level < Level || string.IsNullOrEmpty(LogFile))
                return;
            try
            {
                // The shared instance is the lock, so lines from different threads never
                // interleave within one process.
                lock (Log)
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level.ToString().ToUpper() + " " + msg + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
