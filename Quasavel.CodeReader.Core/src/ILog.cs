/*
 * NullLogger implements ILog with empty methods. LogServiceLocator holds one static logger set by
 * Register and returns it from GetInstance; when none is registered, or null was registered, it
 * returns a NullLogger created on first use and then reused, so GetInstance never returns null.
 */
using System;
using Quasavel.CodeReader.Core.Utils;

namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// Logger that discards all messages.
    /// </summary>
    internal class NullLogger : ILog
    {
        public void Error(String message)
        {
        }

        public void Error(Exception exception)
        {
        }

        public void Error(String message, Exception exception)
        {
        }

        public void Info(String message)
        {

        }
    }

    /// <summary>
    /// Very simple Service Locator. 
    /// </summary>
    public static class LogServiceLocator
    {
        private static ILog _log;
        private static ILog _nullLog;

        public static void Register(ILog log)
        {
            _log = log;
        }

        public static ILog GetInstance()
        {
            return _log ?? (_nullLog ?? (_nullLog = new NullLogger()));
        }
    }

}
