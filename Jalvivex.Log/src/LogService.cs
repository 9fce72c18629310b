/*
 * Sends application messages through NLog to one text file. Init must run first; it installs a
 * configuration that writes every level from Debug upward to the given path. Write maps the custom
 * enum onto NLog levels, while Error, Info and Warn pass an NLog level straight to a shared
 * private helper. Both paths drop blank messages. DisableLogger empties the active rules, so later
 * messages are discarded until Init runs again.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Jalvivex.Log
{
    public class LogService
    {
        /// <summary>
        /// One logger is shared by every static method, and its name matches the "*" rule that Init
        /// adds.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void DisableLogger()
        {
            LogManager.Configuration.LoggingRules.Clear();
            // Existing loggers cache their enabled levels, so this call is needed for the empty
            // rule list to take effect.
            LogManager.ReconfigExistingLoggers();
        }

        public static void Init(string fileName)
        {
            var config = new LoggingConfiguration();

            // Each line reads as [timestamp][Info] message, for example.
            var fileTarget = new FileTarget
            {
                FileName = fileName,
                Layout = @"[${longdate}][${level}] ${message}"
            };

            config.AddTarget("file", fileTarget);

            // Debug is the minimum level, so Fatal and every level below it also reach the file.
            var loggerRule = new LoggingRule("*", LogLevel.Debug, fileTarget);

            config.LoggingRules.Add(loggerRule);

            // Assigning a configuration replaces any earlier one, including one emptied by
            // DisableLogger.
            LogManager.Configuration = config;
        }

        public static void Write(string message, Enums.LoggerLevel level = Enums.LoggerLevel.LOGGER_LEVEL_INFO)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            switch (level)
            {
                case Enums.LoggerLevel.LOGGER_LEVEL_DEBUG:
                    _logger.Log(LogLevel.Debug, message);
                    break;

                case Enums.LoggerLevel.LOGGER_LEVEL_INFO:
                    _logger.Log(LogLevel.Info, message);
                    break;

                case Enums.LoggerLevel.LOGGER_LEVEL_WARNING:
                    _logger.Log(LogLevel.Warn, message);
                    break;

                case Enums.LoggerLevel.LOGGER_LEVEL_ERROR:
                    _logger.Log(LogLevel.Error, message);
                    break;

                case Enums.LoggerLevel.LOGGER_LEVEL_FATAL_ERROR:
                    _logger.Log(LogLevel.Fatal, message);
                    break;

                // Out-of-range values, such as (LoggerLevel)7, fall back to Info.
                default:
                    _logger.Log(LogLevel.Info, message);
                    break;
            }
        }

        public static void Error(string message)
        {
            Log(message, LogLevel.Error);
        }

        public static void Info(string message)
        {
            Log(message, LogLevel.Info);
        }

        public static void Warn(string message)
        {
            Log(message, LogLevel.Warn);
        }

        private static void Log(string message, LogLevel logLevel)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            _logger.Log(logLevel, message);
        }
    }
}
