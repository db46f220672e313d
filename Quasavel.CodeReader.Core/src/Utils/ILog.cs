using System;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// Application log (the entries a user sees), registered through LogServiceLocator.
    /// </summary>
    public interface ILog
    {
        void Error(String message);

        void Error(Exception exception);

        void Error(String message, Exception exception);

        void Info(String message);
    }
}
