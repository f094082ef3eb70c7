/*
 * Exception types for the SQL wrapper, rooted at SQLWException. SQLConnection throws the not-found
 * and authentication types when a connect fails, and records one SQLServerInjectionException for
 * each row a bulk insert could not write.
 */
using System;

namespace injector.sqlwrapper
{
    /// <summary>
    /// A handler for SQLWException catches every type declared here.
    /// </summary>
    [Serializable()]
    public class SQLWException : Exception
    {
        public SQLWException():base()
        {
        }
        public SQLWException(string message) : base(message)
        {
        }
        public SQLWException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// SQLConnection throws this for SQL error numbers 2 and 53 when connecting.
    /// </summary>
    [Serializable()]
    public class SQLServerNotFoundException : SQLWException
    {
        public SQLServerNotFoundException():base()
        {
        }
        public SQLServerNotFoundException(string message) : base(message)
        {
        }
        public SQLServerNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// SQLConnection throws this for SQL error numbers 18456 and 18452 when connecting.
    /// </summary>
    [Serializable()]
    public class SQLAuthException : SQLWException
    {
        public SQLAuthException() : base()
        {
        }
        public SQLAuthException(string message) : base(message)
        {
        }
        public SQLAuthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// SQLConnection throws this for SQL error number 4060 when connecting.
    /// </summary>
    [Serializable()]
    public class SQLDBNotFoundException : SQLWException
    {
        public SQLDBNotFoundException() : base()
        {
        }
        public SQLDBNotFoundException(string message) : base(message)
        {
        }
        public SQLDBNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    [Serializable()]
    public class SQLServerInjectionException : SQLWException
    {
        /// <summary>
        /// Holds the SQL Server error number when the exception is built from a SqlException; the
        /// message-only constructors leave it at 0.
        /// </summary>
        public int Number { get; set; }

        public SQLServerInjectionException() : base()
        {
        }
        public SQLServerInjectionException(string message) : base(message)
        {
        }
        public SQLServerInjectionException(string message, int number) : base(message)
        {
            this.Number = number;
        }
    }
}
