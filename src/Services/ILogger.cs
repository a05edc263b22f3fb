/*
 * Logger whose level is set by SetLogLevel; each entry takes a level plus text, an Item or an
 * exception.
 */
using System;

namespace MelleZo.Services
{
    public interface ILogger
    {
        void SetLogLevel(LogLevel level);

        void Log(LogLevel level, string argument, string msg);
        void Log(LogLevel level, string argument, Item item);
        void Log(LogLevel level, Exception exception);
        void LogError(string argument, string msg);
    }
}
