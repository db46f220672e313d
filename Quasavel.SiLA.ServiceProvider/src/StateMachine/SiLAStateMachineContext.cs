namespace Quasavel.SiLA.ServiceProvider.StateMachine
{
    using System;
    using System.Threading;
    using System.Timers;
    using Quasavel.SiLA.Common;
    using Quasavel.SiLA.ServiceProvider.Commands;
    using Quasavel.SiLA.ServiceProvider.Exceptions;
    using Stateless;

    using Timer = System.Timers.Timer;

    /// <summary>
    /// Context for a SiLA state machine
    /// </summary>
    internal sealed class SiLAStateMachineContext : ISiLAStateMachineContext
    {
        /// <summary>
        /// Gets the device's current internal state.
        /// </summary>
        /// <value>Current internal SiLA state of the device</value>
        public StateMachineInfo StateMachineInfo
        {
            get
            {
                return this.stateMachineInfo;
            }
        }

        /// <summary>
        /// Gets the device's configuration.
        /// </summary>
        /// <value>Configuration of the device</value>
        public DriverConfiguration DriverConfiguration { get; private set; }

        /// <summary>
        /// Gets the asynchronous execution lock.
        /// </summary>
        /// <value>The asynchronous execution lock</value>
        public object AsyncExecutionLock
        {
            get
            {
                return this.asyncExecutionLock;
            }
        }

        /// <summary>
        /// Gets or sets the callback for Abort method synchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<SyncCallbackSiLAContext> AbortSyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback for Abort method asynchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<AsyncCallbackSiLAContext> AbortAsyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback for GetDeviceIdentification method synchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<SyncCallbackSiLAContext, DeviceIdentification> GetDeviceIdentificationSyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback for Initialize method synchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<SyncCallbackSiLAContext> InitializeSyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback for Initialize method asynchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<AsyncCallbackSiLAContext> InitializeAsyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback for Reset method synchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<SyncCallbackSiLAContext> ResetSyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback for Reset method asynchronous execution
        /// </summary>
        /// <value>Return value</value>
        public Action<AsyncCallbackSiLAContext> ResetAsyncCallback { get; set; }

        /// <summary>
        /// Gets the event receiver proxy.
        /// </summary>
        /// <value>The event receiver.</value>
        public ISiLAEventReceiverProxy EventReceiverProxy { get; private set; }

        /// <summary>
        /// Single shared instance handed out through StateMachineInfo; the lock ID, abort flag and
        /// simulation flag all live here, so callbacks and lock checks see the same values.
        /// </summary>
        private StateMachineInfo stateMachineInfo = new StateMachineInfo();

        /// <summary>
        /// One-shot timer (AutoReset is false): once it fires it stays stopped until
        /// LockTimeoutTimerStart runs again.
        /// </summary>
        private Timer LockTimeoutTimer;

        /// <summary>
        /// Shared monitor object exposed as AsyncExecutionLock, so callers can serialize
        /// asynchronous command execution on one object.
        /// </summary>
        private object asyncExecutionLock = new object();

        private AutoResetEvent _waitForAbortFinished = new AutoResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="SiLAStateMachineContext"/> class.
        /// </summary>
        /// <param name="config">The device configuration</param>
        /// <param name="eventReceiverProxy">The event receiver.</param>
        public SiLAStateMachineContext(DriverConfiguration config, ISiLAEventReceiverProxy eventReceiverProxy)
            : this(config, eventReceiverProxy, State.Off)
        {
        }

        /// <summary>
        /// The initial state can be chosen here so a context can start somewhere other than Off;
        /// the public constructor always starts in Off.
        /// </summary>
        internal SiLAStateMachineContext(DriverConfiguration config, ISiLAEventReceiverProxy eventReceiverProxy, State initialState)
        {
            DriverConfiguration = config;
            EventReceiverProxy = eventReceiverProxy;

            // The timer must exist and be wired to the Elapsed handler before the state machine is
            // built, because entering Idle calls LockTimeoutTimerReset on it.
            LockTimeoutTimer = new Timer();
            LockTimeoutTimer.AutoReset = false;
            LockTimeoutTimer.Elapsed += new ElapsedEventHandler(LockTimeoutTimer_Elapsed);

            // Called last, so the triggers and configured states are only built once
            // configuration, proxy and timer are set.
            this.CreateMainStateMachine(initialState);
        }

        /// <summary>
        /// Gets the SiLA state machine.
        /// </summary>
        /// <value>The SiLA state machine</value>
        public StateMachine<State, Trigger> StateMachine { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous GetDeviceIdentification method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerGetDeviceIdentification { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous GetStatus method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerGetStatus { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous Reset method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerReset { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous Initialize method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerInitialize { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous Abort method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerAbort { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous Pause method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerPause { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous DoContinue method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerDoContinue { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous LockDevice method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerLockDevice { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous UnlockDevice method execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerUnlockDevice { get; private set; }

        /// <summary>
        /// Gets the parameterized trigger for asynchronous non mandatory SiLA command execution.
        /// </summary>
        /// <value>The parameterized trigger</value>
        public StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerExecuteCommand { get; private set; }

        /// <summary>
        /// Creates the main state machine.
        /// </summary>
        /// <param name="initialState">State of the initial.</param>
        /// <remarks>The SiLA state machine is defined in "SiLA2 SiLA Device Classes0008V001.pdf"</remarks>
        private void CreateMainStateMachine(State initialState)
        {
            // Each parameterized trigger below is registered with ISiLACommand, so OnEntryFrom
            // handlers receive the command that caused the transition and run its asynchronous
            // part.
            this.StateMachine = new StateMachine<State, Trigger>(initialState);

            this.TriggerGetDeviceIdentification = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.GetDeviceIdentification);
            this.TriggerGetStatus = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.GetStatus);

            this.TriggerReset = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.Reset);
            this.TriggerInitialize = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.Initialize);

            this.TriggerAbort = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.Abort);

            this.TriggerPause = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.Pause);
            this.TriggerDoContinue = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.DoContinue);

            this.TriggerLockDevice = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.LockDevice);
            this.TriggerUnlockDevice = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.UnlockDevice);

            // CommandExecutionStart carries the command for both Locking (from Standby) and
            // Executing (from Idle); the current state decides which entry handler runs.
            this.TriggerExecuteCommand = this.StateMachine.SetTriggerParameters<ISiLACommand>(Trigger.CommandExecutionStart);

            // In every state GetStatus and GetDeviceIdentification are reentries, so they are
            // accepted without a state change; every state except Off can jump back to Busy on
            // Reset.
            this.StateMachine.Configure(State.Off)
                .Permit(Trigger.Reset, State.Busy) // <-- Transition signal with next state
                .PermitReentry(Trigger.GetStatus) // <-- acceptable transition signals but no state change
                .PermitReentry(Trigger.GetDeviceIdentification);

            // State "Busy"
            this.StateMachine.Configure(State.Busy)
                .OnEntryFrom(this.TriggerReset, command => command.ExecuteAsyncPart(), "Execute SiLA command 'Reset'") // <-- On entry function which expect the command which caused the transition
                .Permit(Trigger.ResetOK, State.Standby)
                .Permit(Trigger.ResetFailed, State.ErrorRecoveryRequired)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification);

            // State "Standby"
            this.StateMachine.Configure(State.Standby).Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.LockDevice, State.Locking)
                .Permit(Trigger.UnlockDevice, State.Locking)
                .Permit(Trigger.Initialize, State.Initializing)
                .Permit(Trigger.CommandExecutionStart, State.Locking);

            // State "Locking/Unlocking"
            this.StateMachine.Configure(State.Locking)
                .OnEntryFrom(this.TriggerLockDevice, command => command.ExecuteAsyncPart(), "Execute SiLA command 'LockDevice'")
                .OnEntryFrom(this.TriggerUnlockDevice, command => command.ExecuteAsyncPart(), "Execute SiLA command 'UnlockDevice'")
                .OnEntryFrom(this.TriggerExecuteCommand, command => command.ExecuteAsyncPart(), "Execute SiLA command 'SetConfiguration' or 'GetConfiguration'")
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.LockDeviceOK, State.Standby)
                .Permit(Trigger.UnlockDeviceOK, State.Standby)
                .Permit(Trigger.CommandExecutionOK, State.Standby)
                .Permit(Trigger.CommandExecutionFailed, State.ErrorRecoveryRequired);

            // State "Initializing"
            this.StateMachine.Configure(State.Initializing)
                .OnEntryFrom(this.TriggerInitialize, command => command.ExecuteAsyncPart(), "Execute SiLA command 'Initialize'")
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.InitializeOK, State.Idle)
                .Permit(Trigger.InitializeFailed, State.ErrorRecoveryRequired);

            // State "Idle"
            this.StateMachine.Configure(State.Idle)
                .OnEntry(this.LockTimeoutTimerReset, "Lock timeout timer reset")
                .OnEntryFrom(this.TriggerDoContinue, command => command.ExecuteAsyncPart(), "Execute SiLA command 'DoContinue'")
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.CommandExecutionStart, State.Executing)
                .Permit(Trigger.CommandExecutionFailed, State.ErrorRecoveryRequired)
                .Permit(Trigger.Pause, State.Pausing);

            // State "Executing"
            this.StateMachine.Configure(State.Executing)
                .OnEntryFrom(this.TriggerExecuteCommand, command => command.ExecuteAsyncPart(), "Execute non mandatory SiLA command")
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.CommandExecutionOK, State.Idle)
                .Permit(Trigger.CommandExecutionFailed, State.ErrorRecoveryRequired)
                .Permit(Trigger.Abort, State.Aborting);

            // State "Pausing"
            this.StateMachine.Configure(State.Pausing)
                .OnEntryFrom(this.TriggerPause, command => command.ExecuteAsyncPart(), "Execute SiLA command 'Pause'")
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.PauseOK, State.Paused);

            // State "Paused"
            this.StateMachine.Configure(State.Paused)
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.DoContinue, State.Unpausing);

            // State "Unpausing"
            this.StateMachine.Configure(State.Unpausing)
                .OnEntryFrom(this.TriggerDoContinue, command => command.ExecuteAsyncPart(), "Execute SiLA command 'DoContinue'")
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.DoContinueOK, State.Idle);

            // State "Aborting"
            this.StateMachine.Configure(State.Aborting)
                .OnEntryFrom(this.TriggerAbort, command =>
                {
                    // Set before the abort runs so that code reading StateMachineInfo during the
                    // abort already sees IsAborting; OnExit clears it on any way out of Aborting,
                    // including Reset.
                    this.StateMachineInfo.IsAborting = true;
                    command.ExecuteAsyncPart();
                }, "Execute SiLA command 'Abort'")
                .OnExit(() => { this.StateMachineInfo.IsAborting = false; }, null)
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification)
                .Permit(Trigger.AbortOK, State.Idle)
                .Permit(Trigger.AbortFailed, State.ErrorRecoveryRequired);

            // State "ErrorRecoveryRequired"
            this.StateMachine.Configure(State.ErrorRecoveryRequired)
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification);

            // State "Closing Down"
            this.StateMachine.Configure(State.ClosingDown)
                .Permit(Trigger.Reset, State.Busy)
                .PermitReentry(Trigger.GetStatus)
                .PermitReentry(Trigger.GetDeviceIdentification);
        }

        /// <summary>
        /// Handles a synchronous SiLA command.
        /// </summary>
        /// <param name="command">The command</param>
        /// <returns>
        /// Specific command return value
        /// </returns>
        public SiLAReturnValue HandleCommand(ISiLACommand command)
        {
            // Both logs are written before validation, so rejected commands are logged too.
            SiLAServiceProviderLogger.LogInfo(command.GetShortLogMessage());
            SiLAServiceProviderLogger.LogDebug(command.GetVerboseLogMessage());

            SiLAReturnValue returnValue;
            // Request and lock IDs are checked before the synchronous part runs; a rejected
            // command never reaches ExecuteSyncPart.
            if (this.ContainsErrorOnRequestIdOrLockId(command, out returnValue))
            {
                return returnValue;
            }

            return command.ExecuteSyncPart();
        }

        /// <summary>
        /// Determines whether command contained error on request id or lock id.
        /// </summary>
        /// <param name="command">The command</param>
        /// <param name="silaReturnValue">The SiLA return value</param>
        /// <returns>
        ///   <c>true</c> if command contained error on request id or lock id; otherwise, <c>false</c>.
        /// </returns>
        private bool ContainsErrorOnRequestIdOrLockId(ISiLACommand command, out SiLAReturnValue silaReturnValue)
        {
            // Request ID is checked first, so a command with a bad request ID and a bad lock ID
            // reports return code 6, not 5.
            bool containsError = false;

            int returnCode = SiLAReturnCodes.AsynchronousCommandAccepted;

            // Check request ID
            if (!CheckRequestId(command.RequestId))
            {
                returnCode = SiLAReturnCodes.ErrorOnRequestId;
                containsError = true;
            }
            else
            {
                // Check lock ID; GetStatus carries none and is answered whoever holds the lock
                if (!(command is IGetStatusCommand) && !CheckLockId(command.LockId))
                {
                    returnCode = SiLAReturnCodes.ErrorOnLockId;
                    containsError = true;
                }
            }

            // A response is built even when there is no error (code 2), but the caller uses it
            // only when containsError is true.
            silaReturnValue = Helpers.SiLADataConverter.CreateResponse(1, this.DriverConfiguration.DeviceClass, returnCode);
            return containsError;
        }

        /// <summary>
        /// Checks the lock identifier.
        /// </summary>
        /// <param name="strLockId">The string lock identifier</param>
        /// <returns>
        ///   <c>true</c> if corrected lock id or not locked; otherwise, <c>false</c>.
        /// </returns>
        private bool CheckLockId(string strLockId)
        {
            // When the device is not locked any lock ID passes, including null or empty; when
            // locked, the comparison is exact and case-sensitive.
            if (this.IsLocked() && this.stateMachineInfo.LockId != strLockId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the request identifier.
        /// </summary>
        /// <param name="requestId">The request identifier</param>
        /// <returns>
        ///   <c>true</c> if corrected request ID; otherwise, <c>false</c>.
        /// </returns>
        private bool CheckRequestId(int requestId)
        {
            // Zero and negative request IDs are rejected; any positive value passes, with no check
            // for duplicates.
            return requestId > 0;
        }

        /// <summary>
        /// Determines whether device is locked.
        /// </summary>
        /// <returns>
        /// <c>true</c> if device is locked; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLocked()
        {
            // Locked means LockId is anything other than the empty string; StateMachineInfo starts
            // with an empty lock ID, so a new context is unlocked.
            return this.StateMachineInfo.LockId != string.Empty;
        }

        /// <summary>
        /// Starts the lock timeout timer.
        /// </summary>
        /// <param name="lockId">The lock identifier</param>
        /// <param name="intervalMilliseconds">The interval in milliseconds</param>
        public void LockTimeoutTimerStart(string lockId, double intervalMilliseconds)
        {            
            // The lock ID is stored before the timer starts, so the device counts as locked from
            // this point until stop or expiry.
            this.StateMachineInfo.LockId = lockId;
            this.LockTimeoutTimer.Interval = intervalMilliseconds;
            this.LockTimeoutTimer.Start();
        }

        /// <summary>
        /// Resets the lock timeout timer.
        /// </summary>
        public void LockTimeoutTimerReset()
        {
            // Assigning Interval to itself restarts the countdown of System.Timers.Timer if it is
            // enabled; this is how entering Idle extends the lock timeout.
            this.LockTimeoutTimer.Interval = this.LockTimeoutTimer.Interval;
        }

        /// <summary>
        /// Stops the lock timeout timer.
        /// </summary>
        public void LockTimeoutTimerStop()
        {
            this.LockTimeoutTimer.Stop();
            // Clearing the lock ID after Stop unlocks the device at once.
            this.StateMachineInfo.LockId = string.Empty;
        }

        /// <summary>
        /// Handles the Elapsed event of the LockTimeoutTimer.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="ElapsedEventArgs" /> instance containing the event data</param>
        private void LockTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Expiry only clears the lock ID; the state machine state is left as it is.
            this.StateMachineInfo.LockId = string.Empty;
        }
    }
}
