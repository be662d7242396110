/*
 * Severity values from Info to Fatal; Warn and Warning are separate members.
 */
namespace ZenlaLix.Dal.Exceptions
{
    public enum LogLevel
    {
        Info,
        Warn,
        Warning,
        Error,
        Exception,
        Fatal
    }
}
