/*
 * Represents the failure raised when a retry budget runs out. It wraps the last failure or
 * failures as an AggregateException and exposes a reason id.
 */
namespace WelmeVio.Async
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WelmeVio.ErrorHandling;
    using WelmeVio.Text;

    [Serializable]
    public class MaximumRetriesException : AggregateException, IExceptionWithReasonId
    {
	    public MaximumRetriesException(Exception innerException)
	        : base("Maximum retries exceeded", innerException)
	    {
	    }

	    public MaximumRetriesException(string message)
	        : base(message)
	    {
	    }

	    public MaximumRetriesException(IEnumerable<Exception> innerExeptions)
	        : base("Maximum retries exceeded", innerExeptions)
	    {
	    }

	    public MaximumRetriesException(string message, IEnumerable<Exception> innerExeptions)
	        : base(message, innerExeptions)
	    {
	    }

        public MaximumRetriesException(
            SerializationInfo info,
            StreamingContext  context)
            : base(info, context)
        {
        }
        /// <summary>
        /// The id comes from GetType rather than a fixed name, so each derived exception class
        /// feeds its own type name to ToUrlGuid.
        /// </summary>
        public Guid ReasonId { get { return this.GetType().Name.ToUrlGuid(); } }
	}
}
