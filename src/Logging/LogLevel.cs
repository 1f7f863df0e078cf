/*
 * Declares six log levels whose implicit values rise from None at 0 to Critical at 5.
 */
namespace Logging
{
    public enum LogLevel
    {
        None,
        Debug,
        Info,
        Warn,
        Error,
        Critical
    }
}
