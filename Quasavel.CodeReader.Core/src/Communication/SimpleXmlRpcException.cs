/*
 * Carries a protocol error number alongside the message, and ExecuteCommand turns it into an error
 * response for the command. The constructor that takes only an inner exception leaves the message
 * empty and keeps the wrapped exception as InnerException.
 */
using System;

namespace Quasavel.CodeReader.Core.Communication
{
    public class SimpleXmlRpcException : Exception
    {
        public int ErrorNumber
        {
            get;
            set;
        }

        public SimpleXmlRpcException(int errorNumber, string message) : base(message)
        {
            this.ErrorNumber = errorNumber;
        }

        public SimpleXmlRpcException(int errorNumber, Exception inner) : base(string.Empty, inner)
        {
            this.ErrorNumber = errorNumber;
        }

        public SimpleXmlRpcException(int errorNumber, string message, Exception inner) : base(message, inner)
        {
            this.ErrorNumber = errorNumber;
        }
    }
}
