using System;

namespace activation
{
    /// <summary>
    /// ActException handles error situations in which activation may find
    /// itself, such as an illegal character, the self-destruction method, etc.
    /// </summary>
    public class ActException : Exception
    {
        /// <summary>
        /// Make sure we can pass around a specific error code.
        /// </summary>
        protected ErrorCodes m_error_code;

        /// <summary>
        /// A simple constructor that passes a string along that eventually
        /// reaches the attention of the user.
        /// </summary>
        public ActException(string str) : base(str)
        {
            // A message-only failure carries no specific code, so it reports ERR_UNKNOWN_ERROR
            // when read back for error-graphing.
            m_error_code = ErrorCodes.ERR_UNKNOWN_ERROR;
        }

        /// <summary>
        /// An error constructor meant by-and-large for piping the specific
        /// error code around for error-graphing.
        /// </summary>
        public ActException(ErrorCodes code)
        {
            // No message is passed to the base Exception here, so Message holds the framework's
            // default text rather than anything meant for the user.
            m_error_code = code;
        }

        /// <summary>
        /// A useful helper function for error-graphing purposes, mostly on a
        /// server-side function.
        /// </summary>
        public ErrorCodes GetErrorCode()
        {
            return m_error_code;
        }

    }
}
