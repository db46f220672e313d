namespace Quasavel.SiLA.ServiceProvider
{
    using Quasavel.SiLA.Common;
    using Quasavel.SiLA.ServiceProvider.StateMachine;

    /// <summary>
    /// SiLA synchronous callback context.
    /// </summary>
    public sealed class SyncCallbackSiLAContext : CallbackSiLAContext
    {
        /// <summary>
        /// Gets or sets the estimated duration to execute the command.
        /// </summary>
        /// <value>The duration</value>
        public Duration Duration { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncCallbackSiLAContext"/> class.
        /// </summary>
        /// <param name="requestId">The request identifier</param>
        /// <param name="lockId">The lock identifier</param>
        /// <param name="stateMachineConfiguration">The driver configuration.</param>
        /// <param name="stateMachineInfo">The state machine infos. <see cref="StateMachineInfo" /></param>
        internal SyncCallbackSiLAContext(int requestId, string lockId, DriverConfiguration stateMachineConfiguration, StateMachineInfo stateMachineInfo)
            : base(requestId, lockId, stateMachineConfiguration, stateMachineInfo)
        {
            // One second is the default estimated duration; a synchronous callback overrides it by
            // setting Duration.
            this.Duration = Duration.FromSeconds(1);
        }        
    }
}
