using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Quasavel.SiLA.Common.ServiceContracts
{
    /// <summary>
    /// Callback service contract as defined by the SiLA specification. This interface must be implemented by clients who want to receive events from a SiLA compliant device.
    /// </summary>
    /// <remarks> Each Action is the namespace plus "/" and the operation name. </remarks>
    [ServiceContract(Namespace = Utils.Constants.SILA_NAMESPACE)]
    public interface ISiLAEventReceiver
    {
        /// <summary> Sends an event which provides asynchronous return and intermediate response data. </summary>
        /// <param name="requestId">  	  Identifier for the request. </param>
        /// <param name="dataValue">  	  The data value. Format according to specific command. </param>
        /// <returns> Always SiLAReturnValue (1,"done",NULL,0). </returns>
        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/DataEvent")]
        SiLAReturnValue DataEvent(int requestId, string dataValue);

        /// <summary> Sends an event which provides asynchronous return and error information. </summary>
        /// <param name="requestId">  		  Identifier for the request, which resulted in the error. </param>
        /// <param name="returnValue">  	  The return value that resulted from error. </param>
        /// <param name="continuationTask">   (Optional) continuation task. Device specific. </param>
        /// <returns> SiLAReturnValue acknowledging reception of data. </returns>
        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/ErrorEvent")]
        SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask);

        /// <summary> Sends an event which provides asynchronous return and response information. </summary>
        /// <param name="requestId">  	  Identifier for the request. </param>
        /// <param name="returnValue">  	  The return value. </param>
        /// <param name="responseData">   Information describing the response. </param>
        /// <returns> SiLAReturnValue acknowledging reception of data. </returns>
        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/ResponseEvent")]
        SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData);

        /// <summary> Sends an event which provides information about the status of the device. </summary>
        /// <param name="deviceId">   Identifier for the device which provides the status event. </param>
        /// <param name="returnValue">  	  The return value. </param>
        /// <param name="eventDescription">   Information describing the event. </param>
        /// <returns> SiLAReturnValue acknowledging reception of data. </returns>
        [OperationContract(Action = Utils.Constants.SILA_NAMESPACE + "/StatusEvent")]
        SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription);
    }
}
