using System;

namespace Quasavel.SiLAServiceProvider.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a plug-in's callbacks break the callback rules (wrong
    /// names, parameters or attributes).
    /// </summary>
    public sealed class SiLAPluginWrongAttributeUsageException : Exception
    {
        public SiLAPluginWrongAttributeUsageException(string message)
            : base(message)
        {
        }
    }
}
