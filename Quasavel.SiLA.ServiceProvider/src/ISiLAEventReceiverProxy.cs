using System;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.ServiceProvider.Helpers;

namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>
    /// Client side of the event receiver a SiLA client registered (with Reset or LockDevice).
    /// </summary>
    public interface ISiLAEventReceiverProxy : ISiLAEventReceiver
    {
        /// <summary>
        /// Address of the event receiver; the events go there from the time it is set.
        /// </summary>
        string EventReceiverUri { get; set; }
    }

    /// <summary>
    /// Sends the events that end an asynchronous command part.
    /// </summary>
    internal static class SiLAEventReceiverProxyExtensions
    {
        /// <summary>
        /// Sends the response event of a finished asynchronous part, with the return code, message
        /// and response data the callback left in its context.
        /// </summary>
        internal static SiLAReturnValue SendResponseEvent(this ISiLAEventReceiverProxy proxy, AsyncCallbackSiLAContext silaContext, TimeSpan duration)
        {
            return proxy.ResponseEvent(silaContext.CurrentRequestId, silaContext.CreateResponse(duration), silaContext.ResponseEventData.InnerXml);
        }
    }
}
