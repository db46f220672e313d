/*
 * Describes the context that commands run against: a Stateless state machine over State and
 * Trigger, with one parameterized trigger per mandatory operation plus one for command execution.
 * It also holds settable callbacks for Abort, Initialize, Reset and GetDeviceIdentification, the
 * event receiver proxy, and lock-timeout timer control. The Trigger enum holds the request
 * triggers together with their outcome triggers.
 */
using System;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.ServiceProvider.Commands;
using NLog;
using Stateless;

namespace Quasavel.SiLA.ServiceProvider.StateMachine
{
    public interface ISiLAStateMachineContext
    {
        StateMachine<State, Trigger> StateMachine { get; }

        #region Actions

        /// <summary>
        /// With a TriggerWithParameters&lt;ISiLACommand&gt;, a caller can fire the trigger together
        /// with the command object, and Stateless passes that command to the entry actions set up
        /// for the trigger.
        /// </summary>
        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerGetDeviceIdentification { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerGetStatus { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerReset { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerInitialize { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerAbort { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerPause { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerDoContinue { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerLockDevice { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerUnlockDevice { get; }

        StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> TriggerExecuteCommand { get; }

        #endregion

        #region Common

        StateMachineInfo StateMachineInfo { get; }

        DriverConfiguration DriverConfiguration { get; }

        Object AsyncExecutionLock { get; }

        #endregion Common

        #region MandatoryCommonCommands Callbacks Implementation

        /// <summary>
        /// Abort, Initialize and Reset each have a sync and an async callback slot.
        /// GetDeviceIdentification has only a sync slot, which also receives a
        /// DeviceIdentification, the type of IGetDeviceIdentificationCommand.DeviceDescription.
        /// </summary>
        Action<SyncCallbackSiLAContext> AbortSyncCallback { get; set; }

        Action<AsyncCallbackSiLAContext> AbortAsyncCallback { get; set; }

        Action<SyncCallbackSiLAContext, DeviceIdentification> GetDeviceIdentificationSyncCallback { get; set; }

        Action<SyncCallbackSiLAContext> InitializeSyncCallback { get; set; }

        Action<AsyncCallbackSiLAContext> InitializeAsyncCallback { get; set; }

        Action<SyncCallbackSiLAContext> ResetSyncCallback { get; set; }

        Action<AsyncCallbackSiLAContext> ResetAsyncCallback { get; set; }
        #endregion

        ISiLAEventReceiverProxy EventReceiverProxy { get; }

        /// <summary>
        /// The result type is the same SiLAReturnValue that ExecuteSyncPart and every contract
        /// operation return.
        /// </summary>
        SiLAReturnValue HandleCommand(ISiLACommand command);

        bool IsLocked();

        // Timeout stuff
        void LockTimeoutTimerStart(string lockId, double intervalMilliseconds);

        /// <summary>
        /// Reset and Stop take no arguments. Start takes the lock id and an interval in
        /// milliseconds as a double, whereas CreateLockDeviceCommand receives its lockTimeout as a
        /// string.
        /// </summary>
        void LockTimeoutTimerReset();

        void LockTimeoutTimerStop();
    }

    /// <summary>
    /// The values run from 0 to 22 by position. Reset, Initialize and Abort each have an OK and a
    /// Failed trigger, LockDevice, UnlockDevice, Pause and DoContinue have only an OK trigger, and
    /// GetDeviceIdentification and GetStatus have neither.
    /// </summary>
    public enum Trigger
    {
        GetDeviceIdentification,
        GetStatus,
        Reset,
        ResetOK,
        ResetFailed,
        Initialize,
        InitializeOK,
        InitializeFailed,
        LockDevice,
        LockDeviceOK,
        UnlockDevice,
        UnlockDeviceOK,
        /// <summary>
        /// There are two start triggers for command execution, one named for standby, and they
        /// share one OK and one Failed trigger.
        /// </summary>
        CommandExecutionStartInStandby,
        CommandExecutionStart,
        CommandExecutionOK,
        CommandExecutionFailed,
        Pause,
        PauseOK,
        DoContinue,
        DoContinueOK,
        Abort,
        AbortOK,
        AbortFailed,
    }
}
