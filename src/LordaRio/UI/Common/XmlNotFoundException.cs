/*
 * Declares an exception type with no extra members; its three constructors pass their arguments
 * unchanged to the base Exception constructors.
 */
using System;

namespace LordaRio.UI.Common
{
    public class XmlNotFoundException : Exception
    {
        /// <summary>
        /// Leaves Message as the default text that Exception supplies.
        /// </summary>
        public XmlNotFoundException()
            : base()
        {
        }

        public XmlNotFoundException(string message)
            : base(message)
        {
        }

        public XmlNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
