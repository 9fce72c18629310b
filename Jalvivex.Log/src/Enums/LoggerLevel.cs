/*
 * Severity levels 0 to 4 that Write translates into NLog levels.
 */
namespace Jalvivex.Log.Enums
{
    public enum LoggerLevel : int
    {
        LOGGER_LEVEL_DEBUG = 0,
        LOGGER_LEVEL_INFO = 1,
        LOGGER_LEVEL_WARNING = 2,
        LOGGER_LEVEL_ERROR = 3, 
        LOGGER_LEVEL_FATAL_ERROR = 4,
    }
}
