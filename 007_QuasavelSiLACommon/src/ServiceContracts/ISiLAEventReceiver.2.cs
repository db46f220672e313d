using System.ServiceModel;

namespace Quasavel.SiLA.Common.ServiceContracts
{
    /// <summary>
    /// Callback contract that a device calls on the receiver it was given; each Action is the
    /// namespace plus "/" and the operation name.
    /// </summary>
    [ServiceContract(Namespace = Utils.Constants.SILA_NAMESPACE)]
    public interface ISiLAEventReceiver
    {
        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/DataEvent")]
        SiLAReturnValue DataEvent(int requestId, string dataValue);

        /// <summary>
        /// continuationTask is passed by ref, so the receiver can return a value in it to the
        /// device.
        /// </summary>
        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/ErrorEvent")]
        SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask);

        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/ResponseEvent")]
        SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData);

        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/StatusEvent")]
        SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription);
    }
}
