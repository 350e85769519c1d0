using System;
using System.Runtime.CompilerServices;

namespace ElmeZa.UI.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Ordered from the most to the least verbose; "-log:&lt;level&gt;" picks one by name.
        /// </summary>
        public enum LogLevel
        {
            Trace,
            Debug,
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Lines below this level are dropped.
        /// </summary>
        public static LogLevel CurrentLevel { get; set; } = LogLevel.Warning;

        public static void Trace(string msg = "", [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(LogLevel.Trace, msg, false, member, file);
        }

        public static void Debug(string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(LogLevel.Debug, msg, false, member, file);
        }

        public static void Info(string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(LogLevel.Info, msg, false, member, file);
        }

        /// <summary>
        /// With force set, the line is written whatever CurrentLevel is.
        /// </summary>
        public static void Warning(string msg, bool force = false, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(LogLevel.Warning, msg, force, member, file);
        }

        public static void Error(string msg, bool force = false, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(LogLevel.Error, msg, force, member, file);
        }

        private static void Write(LogLevel level, string msg, bool force, string member, string file)
        {
            if (level < CurrentLevel && !force) return;
            // The file name is cut at either separator, so a path recorded on Windows reads the same here.
            string fileName = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            System.Diagnostics.Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {fileName} {member}: {msg}");
        }
    }
}
