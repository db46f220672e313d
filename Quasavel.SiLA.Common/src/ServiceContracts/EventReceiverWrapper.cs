/*
 * Forwards each event call to a wrapped receiver, copying data on the way: SiLAReturnValue
 * arguments are copied member by member before the call, and each result is copied again on
 * return. The service behavior names the service and uses one instance for every call.
 */
using System.ServiceModel;

namespace Quasavel.SiLA.Common.ServiceContracts
{
    [ServiceBehavior(Name = "EventReceiver", InstanceContextMode = InstanceContextMode.Single)]
    public sealed class EventReceiverWrapper : ISiLAEventReceiver
    {
        private ISiLAEventReceiver eventReceiver;

        public EventReceiverWrapper(ISiLAEventReceiver eventReceiver)
        {
            this.eventReceiver = eventReceiver;
        }

        public SiLAReturnValue DataEvent(int requestId, string dataValue)
        {
            // CreateFrom builds a fresh instance from the four members read by name, and returns
            // null for a null result.
            return SiLAReturnValue.CreateFrom(eventReceiver.DataEvent(requestId, dataValue));
        }

        public SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask)
        {
            SiLAReturnValue deepCopiedReturnValue = SiLAReturnValue.CreateFrom(returnValue);
            // continuationTask is passed by ref straight through, so a value set by the wrapped
            // receiver reaches the caller.
            return SiLAReturnValue.CreateFrom(eventReceiver.ErrorEvent(requestId, deepCopiedReturnValue, ref continuationTask));
        }

        public SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData)
        {
            SiLAReturnValue deepCopiedReturnValue = SiLAReturnValue.CreateFrom(returnValue);
            return SiLAReturnValue.CreateFrom(eventReceiver.ResponseEvent(requestId, deepCopiedReturnValue, responseData));
        }

        public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription)
        {
            SiLAReturnValue deepCopiedReturnValue = SiLAReturnValue.CreateFrom(returnValue);
            return SiLAReturnValue.CreateFrom(eventReceiver.StatusEvent(deviceId, deepCopiedReturnValue, eventDescription));
        }
    }
}
