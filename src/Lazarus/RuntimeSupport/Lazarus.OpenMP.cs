using System;
using System.Runtime.Serialization;
#pragma warning disable 109

namespace RuntimeSupport
{
    /// <summary>
    /// Serializable, with the protected serialization constructor, so it can cross appdomain
    /// boundaries.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        /// <summary>Initializes a new instance of the OpenMPWithMultipleAppdomainsException using seralized data.</summary>
        /// <param name="info">Holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">Contains contextual information about the source or destination.</param>
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>Initializes a new instance of the OpenMPWithMultipleAppdomainsException class.</summary>
        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }

}
#pragma warning restore 109
