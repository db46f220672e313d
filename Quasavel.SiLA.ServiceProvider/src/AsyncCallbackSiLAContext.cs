namespace Quasavel.SiLA.ServiceProvider
{
    using System.Collections.Generic;
    using System.Xml;
    using Quasavel.SiLA.ServiceProvider.StateMachine;

    /// <summary>
    /// SiLA asynchronous callback context
    /// </summary>
    public sealed class AsyncCallbackSiLAContext : CallbackSiLAContext
    {
        /// <summary>
        /// Gets or sets the response event data.
        /// </summary>
        /// <value>XmlDocument value</value>
        public XmlDocument ResponseEventData { get; set; }

        /// <summary>
        /// Gets or sets a list of data event data.
        /// </summary>
        /// <value>Indexed XmlDocument values</value>
        public List<XmlDocument> DataEventData { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncCallbackSiLAContext"/> class.
        /// </summary>
        /// <param name="requestId">The request identifier</param>
        /// <param name="lockId">The lock identifier</param>
        /// <param name="stateMachineConfiguration">The driver configuration.</param>
        /// <param name="stateMachineInfo">The state machine infos. <see cref="StateMachineInfo" /></param>
        internal AsyncCallbackSiLAContext(int requestId, string lockId, DriverConfiguration stateMachineConfiguration, StateMachineInfo stateMachineInfo) 
            : base(requestId, lockId, stateMachineConfiguration, stateMachineInfo)
        {
            // Both start as empty objects, so an asynchronous callback can add response and data
            // events without checking for null.
            this.ResponseEventData = new XmlDocument();
            this.DataEventData = new List<XmlDocument>();
        }        
    }
}
