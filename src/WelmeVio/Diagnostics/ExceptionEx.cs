using System;
using System.Text;

namespace WelmeVio.Diagnostics
{
    /// <summary>
    /// Exception texts for the logs.
    /// </summary>
    public static class ExceptionEx
    {
        /// <summary>
        /// The exception as ToString gives it, followed by the inner exceptions of an aggregate
        /// exception, which ToString leaves out after the first.
        /// </summary>
        public static string ToStringEx(this Exception exception)
        {
            if (exception == null)
                return string.Empty;
            AggregateException aggregate = exception as AggregateException;
            if (aggregate == null || aggregate.InnerExceptions.Count <= 1)
                return exception.ToString();
            StringBuilder text = new StringBuilder(exception.ToString());
            for (int i = 1; i < aggregate.InnerExceptions.Count; i++)
            {
                text.AppendLine();
                text.AppendFormat("---> (Inner Exception #{0}) {1}<---", i, aggregate.InnerExceptions[i].ToStringEx());
            }
            return text.ToString();
        }

        /// <summary>
        /// The stack traces of the exception and of its inner exceptions, innermost first, joined
        /// as Exception.ToString joins them, so the result can be found in that text.
        /// </summary>
        public static string GetFullStackTrace(this Exception exception)
        {
            string trace = null;
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (string.IsNullOrEmpty(current.StackTrace))
                    continue;
                trace = trace == null
                    ? current.StackTrace
                    : current.StackTrace + Environment.NewLine + "   --- End of inner exception stack trace ---" + Environment.NewLine + trace;
            }
            return trace ?? string.Empty;
        }

        /// <summary>
        /// The messages of the exception and of its inner exceptions (each of an aggregate), outermost
        /// first, one a line; for error texts shown to the user, where the inner cause is the useful part.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            if (exception == null)
                return string.Empty;
            StringBuilder text = new StringBuilder(exception.Message);
            AggregateException aggregate = exception as AggregateException;
            foreach (Exception inner in aggregate != null ? aggregate.InnerExceptions : (System.Collections.Generic.IEnumerable<Exception>)new[] { exception.InnerException })
            {
                if (inner == null)
                    continue;
                text.AppendLine();
                text.Append(inner.GetAllMessages());
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes the exception, with its inner exceptions, to the debug log under the name of the
        /// method that threw it; for exceptions that are caught and passed over.
        /// </summary>
        public static void Trace(this Exception exception)
        {
            if (exception == null)
                return;
            string category = exception.TargetSite != null && exception.TargetSite.DeclaringType != null
                ? exception.TargetSite.DeclaringType.Name + "." + exception.TargetSite.Name
                : exception.GetType().Name;
            WelmeVio.Logging.EventLog.LogDebug(category, exception.Message, exception.ToStringEx());
        }
    }
}
