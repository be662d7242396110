/*
 * Defines an exception whose Message is meant for users, tagged with a LogLevel that defaults to
 * Error. Every constructor funnels into the (message, innerException, logLevel) one, the only
 * place the level is stored. The format overloads run string.Format first, so ("Asset {0} has no
 * id", "A1") gives the message "Asset A1 has no id".
 */
using System;

namespace ZenlaLix.Dal.Exceptions
{
    /// <summary>
    /// An exception whose message can be shown to the user as it is.
    /// </summary>
    public class FriendlyException : Exception
    {
        public LogLevel LogLevel { get; }

        /// <summary>
        /// The cast selects the Exception overload; a bare null would also fit the object[]
        /// parameter, which would make the call ambiguous.
        /// </summary>
        public FriendlyException(string message, LogLevel logLevel = LogLevel.Error)
            : this(message, (Exception)null, logLevel) { }

        public FriendlyException(string message, Exception innerException, LogLevel logLevel = LogLevel.Error)
            : base(message, innerException)
        {
            LogLevel = logLevel;
        }

        /// <summary>
        /// If the format has more placeholders than arguments, string.Format throws FormatException
        /// here, before the exception is built.
        /// </summary>
        public FriendlyException(string format, object arg, LogLevel logLevel = LogLevel.Error)
            : this(string.Format(format, arg), (Exception)null, logLevel) { }

        public FriendlyException(string format, object arg, Exception innerException, LogLevel logLevel = LogLevel.Error)
            : this(string.Format(format, arg), innerException, logLevel) { }

        public FriendlyException(string format, object arg0, object arg1, LogLevel logLevel = LogLevel.Error)
            : this(string.Format(format, arg0, arg1), (Exception)null, logLevel) { }

        public FriendlyException(string format, object arg0, object arg1, Exception innerException, LogLevel logLevel = LogLevel.Error)
            : this(string.Format(format, arg0, arg1), innerException, logLevel) { }

        public FriendlyException(string format, object[] args, LogLevel logLevel = LogLevel.Error)
            : this(string.Format(format, args), (Exception)null, logLevel) { }

        public FriendlyException(string format, object[] args, Exception innerException, LogLevel logLevel = LogLevel.Error)
            : this(string.Format(format, args), innerException, logLevel) { }
    }
}
