/*
 * Declares a leveled logging contract with six levels, trace through fatal, and an enabled flag
 * for each level. Debug, Info, Warn and Error offer plain and format-string calls, while Trace and
 * Fatal offer only format-string calls. Every level also has overloads that take an exception.
 */
using System;

namespace Lordatec.Framework.Common.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// In the format overloads the exception comes first, because C# requires a params array to
        /// be the last parameter.
        /// </summary>
        void TraceFormat(string message, params object[] args);
        void TraceFormat(Exception e, string message, params object[] args);
        void Debug(string message);
        void Debug(string message, Exception e);
        void DebugFormat(string message, params object[] args);
        void DebugFormat(Exception e, string message, params object[] args);
        void Info(string message);
        void Info(string message, Exception e);
        void InfoFormat(string message, params object[] args);
        void InfoFormat(Exception e, string message, params object[] args);
        void Warn(string message);
        void Warn(string message, Exception e);
        void WarnFormat(string message, params object[] args);
        void WarnFormat(Exception e, string message, params object[] args);
        void Error(string message);
        void Error(string message, Exception e);
        void ErrorFormat(string message, params object[] args);
        void ErrorFormat(Exception e, string message, params object[] args);
        void FatalFormat(string message, params object[] args);
        void FatalFormat(Exception e, string message, params object[] args);
        /// <summary>
        /// Callers can check a flag before building costly arguments for a call at that level.
        /// </summary>
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
    }
}
