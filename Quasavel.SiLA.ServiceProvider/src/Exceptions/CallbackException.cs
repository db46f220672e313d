namespace Quasavel.SiLA.ServiceProvider.Exceptions
{
    using System;

    /// <summary>
    /// General exception from inside the <see cref="ISiLAServiceProvider" /> implementation for providing a return code and a message.
    /// </summary>
    /// <seealso cref="ISiLAServiceProvider" />
    public abstract class CallbackException : Exception
    {
        /// <summary>
        /// Gets the return code.
        /// </summary>
        public int ReturnCode { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackException"/> class.
        /// </summary>
        public CallbackException(int returnCode, string message)
            : base(message)
        {
            // The return code travels with the exception so the catching code can turn a callback
            // failure into a SiLA response.
            this.ReturnCode = returnCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackException"/> class.
        /// </summary>
        public CallbackException(int returnCode, string message, Exception inner)
            : base(message, inner)
        {
            this.ReturnCode = returnCode;
        }
    }
}
