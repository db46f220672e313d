using System;

namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>The exception that is thrown when an error occurs from which the command can go on;
    /// its return code and message are answered, the command still counts as executed.
    /// </summary>
    public sealed class RecoverableErrorException : Exceptions.CallbackException
    {
        public RecoverableErrorException(int returnCode, string message)
            : base(returnCode, message)
        {
        }

        public RecoverableErrorException(int returnCode, string message, Exception inner)
            : base(returnCode, message, inner)
        {
        }
    }
}
