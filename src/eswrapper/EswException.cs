/*
 * Defines the program's exception hierarchy, rooted at EswException, which derives from
 * System.Exception, so catching EswException handles every type here. EswCreateItemException is a
 * middle branch: EswBadDestinationException, EswBadItemException and
 * EswExportToMailboxRootException derive from it. The other types derive directly from
 * EswException. Every class exposes the same three constructors, and each passes its arguments
 * straight to its base class without adding state, so Message and InnerException behave as in
 * System.Exception.
 */
using System;

namespace eswrapper
{
    // Base exception for all custom EswExceptions
    [Serializable()]
    public class EswException : System.Exception
    {
        /// <summary>
        /// The parameterless form leaves Message at the default text that System.Exception
        /// supplies.
        /// </summary>
        public EswException() : base() { }
        public EswException(string message) : base(message) { }
        /// <summary>
        /// Keeping innerException lets a handler reach the lower-level error that caused this one,
        /// for example through InnerException.
        /// </summary>
        public EswException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for EswCreateFolder
    [Serializable()]
    public class EswCreateFolderException : EswException
    {
        public EswCreateFolderException() : base() { }
        public EswCreateFolderException(string message) : base(message) { }
        public EswCreateFolderException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for EswEditFolder
    [Serializable()]
    public class EswEditFolderException : EswException
    {
        public EswEditFolderException() : base() { }
        public EswEditFolderException(string message) : base(message) { }
        public EswEditFolderException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for all EswCreateItemXYZ calls
    [Serializable()]
    public class EswCreateItemException : EswException
    {
        /// <summary>
        /// A catch for this type also catches its three subclasses, so a handler can treat every
        /// item-creation failure alike.
        /// </summary>
        public EswCreateItemException() : base() { }
        public EswCreateItemException(string message) : base(message) { }
        public EswCreateItemException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for invalid destination passed to EswCreateItemXYZ
    [Serializable()]
    public class EswBadDestinationException : EswCreateItemException
    {
        /// <summary>
        /// Because this type derives from EswCreateItemException, a catch clause for it must come
        /// before one for EswCreateItemException in the same try, or C# rejects the later clause as
        /// unreachable.
        /// </summary>
        public EswBadDestinationException() : base() { }
        public EswBadDestinationException(string message) : base(message) { }
        public EswBadDestinationException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for bad item passed to EswCreateItemXYZ
    [Serializable()]
    public class EswBadItemException : EswCreateItemException
    {
        /// <summary>
        /// The same ordering rule as for EswBadDestinationException applies when catching both this
        /// and EswCreateItemException.
        /// </summary>
        public EswBadItemException() : base() { }
        public EswBadItemException(string message) : base(message) { }
        public EswBadItemException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception thrown on mailbox mismatch: resource presented does not belong to
    // target mailbox
    [Serializable()]
    public class EswMailboxMismatchException : EswException
    {
        /// <summary>
        /// This type sits outside the item-creation branch, so a catch for EswCreateItemException
        /// does not handle it.
        /// </summary>
        public EswMailboxMismatchException() : base() { }
        public EswMailboxMismatchException(string message) : base(message) { }
        public EswMailboxMismatchException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception thrown by any generic Active Directory or LDAP operation
    public class EswADException : EswException
    {
        /// <summary>
        /// Only EswException, or System.Exception, catches this type, since it derives directly
        /// from EswException.
        /// </summary>
        public EswADException() : base() { }
        public EswADException(string message) : base(message) { }
        public EswADException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception thrown when a mailbox cannot be resolved
    [Serializable()]
    public class EswFindMailboxException : EswException
    {
        public EswFindMailboxException() : base() { }
        public EswFindMailboxException(string message) : base(message) { }
        public EswFindMailboxException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for all EswBadXML
    [Serializable()]
    public class EswBadXMLException : EswException
    {
        public EswBadXMLException() : base() { }
        public EswBadXMLException(string message) : base(message) { }
        public EswBadXMLException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for attempting to export to a mailbox root
    [Serializable()]
    public class EswExportToMailboxRootException : EswCreateItemException
    {
        /// <summary>
        /// This type belongs to the item-creation branch, so a handler for EswCreateItemException
        /// also receives it.
        /// </summary>
        public EswExportToMailboxRootException() : base() { }
        public EswExportToMailboxRootException(string message) : base(message) { }
        public EswExportToMailboxRootException(string message, System.Exception innerException) : base(message, innerException) { }
    }

    // Exception for all EswInternalError
    [Serializable()]
    public class EswInternalException : EswException
    {
        public EswInternalException() : base() { }
        public EswInternalException(string message) : base(message) { }
        public EswInternalException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
