/*
 * Adds a public method for each of several LoggingBase overloads, covering debug, error, event,
 * method start and end, and unhandled exception calls, and forwards every call to the base method
 * with the same arguments, adding no behavior of its own. Because names and signatures match,
 * these members hide the inherited ones, so callers holding a LoggingBaseEx reference reach these
 * forwarding versions.
 */
using WelmeVio.Custom;
using System;
using System.Runtime.CompilerServices;

namespace WelmeVio.Logging
{
    public class LoggingBaseEx : WelmeVio.Logging.LoggingBase
    {
        public LoggingBaseEx()
        {
        }

        public void LogDebug(string title)
        {
            base.LogDebug(title);
        }

        public void LogDebug(string title, string description)
        {
            base.LogDebug(title, description);
        }

        public void LogDebug(string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            base.LogDebug(title, description, attachmentType, attachment);
        }

        /// <summary>
        /// The six LogError overloads differ only in which of exception, description and attachment
        /// are supplied; each keeps the level and error number first.
        /// </summary>
        public void LogError(ErrorLevel level, string errorNumber, string title)
        {
            base.LogError(level, errorNumber, title);
        }

        public void LogError(ErrorLevel level, string errorNumber, string title, Exception exception)
        {
            base.LogError(level, errorNumber, title, exception);
        }

        public void LogError(ErrorLevel level, string errorNumber, string title, string description)
        {
            base.LogError(level, errorNumber, title, description);
        }

        public void LogError(ErrorLevel level, string errorNumber, string title, Exception exception, string description)
        {
            base.LogError(level, errorNumber, title, exception, description);
        }

        public void LogError(ErrorLevel level, string errorNumber, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            base.LogError(level, errorNumber, title, description, attachmentType, attachment);
        }

        public void LogError(ErrorLevel level, string errorNumber, string title, Exception exception, string description, LogAttachmentType attachmentType, string attachment)
        {
            base.LogError(level, errorNumber, title, exception, description, attachmentType, attachment);
        }

        public void LogEvent(EventLevel level, string title)
        {
            base.LogEvent(level, title);
        }

        public void LogEvent(EventLevel level, string title, string description)
        {
            base.LogEvent(level, title, description);
        }

        public void LogEvent(EventLevel level, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            base.LogEvent(level, title, description, attachmentType, attachment);
        }

        public void LogMethodEnd()
        {
            base.LogMethodEnd();
        }

        /// <summary>
        /// A call with one argument binds here rather than to the params overload, since the plain
        /// object form is preferred; two or more arguments, or an object[] passed directly, go to
        /// the params overload below.
        /// </summary>
        public void LogMethodEnd(object returnValue)
        {
            base.LogMethodEnd(returnValue);
        }

        public void LogMethodEnd(params object[] args)
        {
            base.LogMethodEnd(args);
        }

        /// <summary>
        /// With no arguments, args arrives as an empty array, not null.
        /// </summary>
        public void LogMethodStart(params object[] args)
        {
            base.LogMethodStart(args);
        }

        public void LogUnhandledException(string errorNumber, Exception e)
        {
            base.LogUnhandledException(errorNumber, e);
        }
    }
}
