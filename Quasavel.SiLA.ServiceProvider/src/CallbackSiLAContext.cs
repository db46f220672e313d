namespace Quasavel.SiLA.ServiceProvider
{
    using Quasavel.SiLA.ServiceProvider.StateMachine;

    /// <summary>
    /// SiLA callback context for device related reason
    /// </summary>
    public abstract class CallbackSiLAContext
    {
        /// <summary>
        /// Gets the device class.
        /// </summary>
        /// <value>The device class</value>
        internal int DeviceClass { get; private set; }

        /// <summary>
        /// Gets device identifier.
        /// </summary>
        /// <value>Device identifier</value>
        public string DeviceId { get; private set; }

        /// <summary>
        /// Device address.
        /// </summary>
        /// <value>
        /// Device address
        /// </value>
        public string DeviceAddress { get; private set; }

        /// <summary>
        /// Gets request identifier.
        /// </summary>
        /// <value>Request identifier</value>
        public int CurrentRequestId { get; private set; }

        /// <summary>
        /// Gets lock identifier.
        /// </summary>
        /// <value>Lock identifier</value>
        public string CurrentLockId { get; private set; }

        /// <summary>
        /// Gets the state machine infos. <see cref="StateMachineInfo" />
        /// </summary>
        /// <value>
        /// The state machine info. <see cref="StateMachineInfo" />
        /// </value>
        public StateMachineInfo StateMachineInfo { get; private set; }

        /// <summary>
        /// Gets or sets the return values for method callback.
        /// </summary>
        /// <value>Return value</value>
        public int ReturnCode { get; set; }

        /// <summary>
        /// Gets or sets the returnvalue facilities for further error messages.
        /// </summary>
        /// <value>Return message</value>
        public string Message { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackSiLAContext"/> class.
        /// </summary>
        /// <param name="requestId">The request identifier</param>
        /// <param name="lockId">The lock identifier</param>
        /// <param name="driverConfiguration">The driver configuration.</param>
        /// <param name="stateMachineInfo">The state machine infos. <see cref="StateMachineInfo" /></param>
        internal CallbackSiLAContext(int requestId, string lockId, DriverConfiguration driverConfiguration, StateMachineInfo stateMachineInfo)
        {
            // Device class, ID and address are copied when the context is created, so later
            // changes to the configuration do not reach a context already made.
            this.DeviceClass = driverConfiguration.DeviceClass;
            this.DeviceId = driverConfiguration.DeviceId;
            this.DeviceAddress = driverConfiguration.DeviceAddress;
            // The request and lock IDs are those of the command that caused the callback, not the
            // device's current lock.
            this.CurrentRequestId = requestId;
            this.CurrentLockId = lockId;
            // The StateMachineInfo itself is shared, not a snapshot, so the callback sees live
            // lock and abort state.
            this.StateMachineInfo = stateMachineInfo;    
        }
    }
}
