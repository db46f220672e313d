/*
 * Declares a disposable listener that is started for a SiLA namespace, exposes its URI and start
 * state, and raises data, error, response and status events. Host and Port are write-only
 * settings.
 */
using System;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public interface IEventReceiver : IDisposable
    {
        #region Public properties

        string Host { set; }
        int Port { set; }
        Uri EventReceiverUri { get; }
        bool IsStarted { get; }

        #endregion

        #region Events

        event Action<int, string> DataEventHandler;
        event Action<int, SiLAReturnValue, string> ErrorEventHandler;
        event Action<int, SiLAReturnValue, string> ResponseEventHandler;
        /// <summary>
        /// Unlike the other three events, this one takes a string rather than an int as its first
        /// argument.
        /// </summary>
        event Action<string, SiLAReturnValue, string> StatusEventHandler;

        #endregion

        #region Public methods

        void Start(string silaNamespace);
        void Stop();

        #endregion
    }
}
