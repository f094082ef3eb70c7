/*
 * Declares the exception types of the eswrapper namespace as one hierarchy rooted at EswException,
 * which derives from Exception. EswCreateItemException sits in the middle:
 * EswBadDestinationException, EswBadItemException and EswExportToMailboxRootException derive from
 * it, and the other types derive from EswException directly. Each constructor only forwards its
 * message and inner exception to the base type, so the types differ only in which catch clauses
 * select them.
 */
using System;

namespace injector.eswrapper
{
    /// <summary>
    /// A handler for EswException catches every type declared here, so handlers for the narrower
    /// types have to come before it in the same try statement.
    /// </summary>
    [Serializable()]
    public class EswException : Exception
    {
        /// <summary>
        /// Message and InnerException read back exactly as passed, and the parameterless form keeps
        /// the default message supplied by Exception.
        /// </summary>
        public EswException()
            : base()
        {
        }
        public EswException(string message)
            : base(message)
        {
        }
        public EswException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives directly from EswException, so a handler written for EswCreateItemException does not
    /// catch it.
    /// </summary>
    [Serializable()]
    public class EswCreateFolderException : EswException
    {
        public EswCreateFolderException()
            : base()
        {
        }
        public EswCreateFolderException(string message)
            : base(message)
        {
        }
        public EswCreateFolderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Catching this type also catches EswBadDestinationException, EswBadItemException and
    /// EswExportToMailboxRootException, which a handler can still tell apart by their runtime type.
    /// </summary>
    [Serializable()]
    public class EswCreateItemException : EswException
    {
        public EswCreateItemException() : base()
        {
        }
        public EswCreateItemException(string message) : base(message)
        {
        }
        public EswCreateItemException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Subtype of EswCreateItemException, so handlers for either base type catch it.
    /// </summary>
    [Serializable()]
    public class EswBadDestinationException : EswCreateItemException
    {
        public EswBadDestinationException()
            : base()
        {
        }
        public EswBadDestinationException(string message)
            : base(message)
        {
        }
        public EswBadDestinationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Subtype of EswCreateItemException, caught by handlers for it and for EswException.
    /// </summary>
    [Serializable()]
    public class EswBadItemException : EswCreateItemException
    {
        public EswBadItemException()
            : base()
        {
        }
        public EswBadItemException(String message)
            : base(message)
        {
        }
        public EswBadItemException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives directly from EswException and adds no members of its own.
    /// </summary>
    [Serializable()]
    public class EswMailboxMismatchException : EswException
    {
        public EswMailboxMismatchException()
            : base()
        {
        }
        public EswMailboxMismatchException(String message)
            : base(message)
        {
        }
        public EswMailboxMismatchException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives directly from EswException and adds no members of its own.
    /// </summary>
    public class EswADException : EswException
    {
        public EswADException()
            : base()
        {
        }
        public EswADException(String message)
            : base(message)
        {
        }
        public EswADException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable()]
    public class EswFindMailboxException : EswException
    {
        public EswFindMailboxException() : base()
        {
        }
        public EswFindMailboxException(String message) : base(message)
        {
        }
        public EswFindMailboxException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }

    [Serializable()]
    public class EswBadXMLException : EswException
    {
        public EswBadXMLException()
            : base()
        {
        }
        public EswBadXMLException(String message)
            : base(message)
        {
        }
        public EswBadXMLException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Subtype of EswCreateItemException, caught by handlers for it and for EswException.
    /// </summary>
    [Serializable()]
    public class EswExportToMailboxRootException : EswCreateItemException
    {
        public EswExportToMailboxRootException()
            : base()
        {
        }
        public EswExportToMailboxRootException(String message)
            : base(message)
        {
        }
        public EswExportToMailboxRootException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable()]
    public class EswInternalException : EswException
    {
        public EswInternalException()
            : base()
        {
        }
        public EswInternalException(string message)
            : base(message)
        {
        }
        public EswInternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable()]
    public class EswEditFolderException : EswException
    {
        public EswEditFolderException()
            : base()
        {
        }
        public EswEditFolderException(string message)
            : base(message)
        {
        }
        public EswEditFolderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
