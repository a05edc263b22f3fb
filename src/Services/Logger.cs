/*
 * Writes log lines to the debug output, keeping only those allowed by the current level, which
 * starts at Info.
 */
using System;
using System.Diagnostics;

namespace MelleZo.Services
{
    public class Logger : ILogger
    {
        LogLevel _level = LogLevel.Info;

        public void SetLogLevel(LogLevel level)
        {
            _level = level;
        }

        public void Log(LogLevel level, string argument, string msg)
        {
            // LogLevel.None is never written; any other level passes when it compares at or below
            // the configured level.
            if (level != LogLevel.None && level <= _level)
                Debug.WriteLine($"{DateTime.Now:s} {level} {argument}: {msg}");
        }

        public void Log(LogLevel level, string argument, Item item)
        {
            Log(level, argument, item?.Text);
        }

        public void Log(LogLevel level, Exception exception)
        {
            // The exception's type name becomes the argument and its full ToString, stack trace
            // included, the message.
            Log(level, exception.GetType().Name, exception.ToString());
        }

        public void LogError(string argument, string msg) => Log(LogLevel.Error, argument, msg);
    }
}
