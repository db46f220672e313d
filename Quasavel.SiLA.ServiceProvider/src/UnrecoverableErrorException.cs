using System;

namespace Quasavel.SiLA.ServiceProvider
{

    /// <summary>The exception that is thrown when some unrecoverable error occurs.
    /// </summary> 
    public sealed class UnrecoverableErrorException : Exceptions.CallbackException
    {
        /// <summary>
        /// Passes the return code and message unchanged to CallbackException, with no underlying
        /// cause.
        /// </summary>
        public UnrecoverableErrorException(int returnCode, string message)
            : base(returnCode, message)
        {

        }

        /// <summary>
        /// Use this overload to keep the underlying exception as the cause.
        /// </summary>
        public UnrecoverableErrorException(int returnCode, string message, Exception inner)
            : base(returnCode, message, inner)
        {

        }
    }
}
