/*
 * Gives derived classes short logging methods that forward to the static EventLog, passing the
 * current instance as the source. Each overload maps onto an EventLog call with the same trailing
 * arguments plus that instance, so subclasses never pass themselves. The class is abstract and
 * serializable and derives from ContextBoundDisposableObject, and it adds no state of its own.
 */
using System;
using System.Runtime.CompilerServices;

namespace WelmeVio.Logging
{
    [Serializable]
    public abstract class LoggingBase : ContextBoundDisposableObject
    {
        /// <summary>
        /// Keeps the JIT from inlining this method into its caller, so it stays a distinct frame on
        /// the call stack. The LogMethodEnd overloads carry no such attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void LogMethodStart(params object[] args)
        {
            EventLog.LogMethodStart(this, args);
        }

        protected void LogMethodEnd()
        {
            EventLog.LogMethodEnd(this);
        }

        protected void LogMethodEnd(object returnValue)
        {
            EventLog.LogMethodEnd(this, returnValue);
        }

        /// <summary>
        /// A single argument binds to the object overload above. An object[] argument, however,
        /// binds here in normal form and arrives as the args array, not as one return value.
        /// </summary>
        protected void LogMethodEnd(params object[] args)
        {
            EventLog.LogMethodEnd(this, args);
        }

        /// <summary>
        /// The error number and exception are handed on unchanged, with this instance as the
        /// source.
        /// </summary>
        protected void LogUnhandledException(string errorNumber, Exception e)
        {
            EventLog.LogUnhandledException(this, errorNumber, e);
        }

        /// <summary>
        /// The attachment type and attachment string are forwarded together; the shorter overloads
        /// below simply omit the trailing arguments.
        /// </summary>
        protected void LogDebug(string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            EventLog.LogDebug(this, title, description, attachmentType, attachment);
        }

        protected void LogDebug(string title, string description)
        {
            EventLog.LogDebug(this, title, description);
        }

        protected void LogDebug(string title)
        {
            EventLog.LogDebug(this, title);
        }

        protected void LogEvent(EventLevel level, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            EventLog.LogEvent(this, level, title, description, attachmentType, attachment);
        }

        protected void LogEvent(EventLevel level, string title, string description)
        {
            EventLog.LogEvent(this, level, title, description);
        }

        protected void LogEvent(EventLevel level, string title)
        {
            EventLog.LogEvent(this, level, title);
        }

        /// <summary>
        /// The LogError overloads differ only in which of exception, description and attachment
        /// they pass; level, error number and title are always required.
        /// </summary>
        protected void LogError(ErrorLevel level, string errorNumber, string title, Exception exception, string description, LogAttachmentType attachmentType, string attachment)
        {
            EventLog.LogError(this, level, errorNumber, title, exception, description, attachmentType, attachment);
        }

        protected void LogError(ErrorLevel level, string errorNumber, string title, Exception exception, string description)
        {
            EventLog.LogError(this, level, errorNumber, title, exception, description);
        }

        protected void LogError(ErrorLevel level, string errorNumber, string title, string description, LogAttachmentType attachmentType, string attachment)
        {
            EventLog.LogError(this, level, errorNumber, title, description, attachmentType, attachment);
        }

        protected void LogError(ErrorLevel level, string errorNumber, string title, string description)
        {
            EventLog.LogError(this, level, errorNumber, title, description);
        }

        protected void LogError(ErrorLevel level, string errorNumber, string title, Exception exception)
        {
            EventLog.LogError(this, level, errorNumber, title, exception);
        }

        protected void LogError(ErrorLevel level, string errorNumber, string title)
        {
            EventLog.LogError(this, level, errorNumber, title);
        }
    }
}
