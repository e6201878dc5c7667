using System;
using System.Collections.Generic;

namespace WelmeVio.Diagnostics
{
    /// <summary>
    /// The messages of an exception and of the exceptions inside it, for one line of a log or a
    /// report.
    /// </summary>
    public static class ExceptionMessages
    {
        /// <summary>
        /// The message of the exception followed by those of its inner exceptions, outermost
        /// first (every inner exception of an aggregate exception), a message repeated by the
        /// exception that wraps it given once.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            List<string> messages = new List<string>();
            AddMessages(exception, messages);
            return string.Join(" ", messages);
        }

        static void AddMessages(Exception exception, List<string> messages)
        {
            if (exception == null)
                return;
            if (!string.IsNullOrEmpty(exception.Message) && !messages.Contains(exception.Message))
                messages.Add(exception.Message);
            AggregateException aggregate = exception as AggregateException;
            if (aggregate != null)
            {
                foreach (Exception inner in aggregate.InnerExceptions)
                    AddMessages(inner, messages);
            }
            else
            {
                AddMessages(exception.InnerException, messages);
            }
        }
    }
}
