/*
 * Tests the device state machine directly, without a host. Each test builds a
 * SiLAStateMachineContext in a chosen state, creates commands through CommandFactory and passes
 * them to HandleCommand, then checks the return code and the resulting state. Run waits for a
 * command's asynchronous part, so the state read afterwards is the one that part leaves behind.
 * NullEventReceiverProxy answers every event with an empty return value, so commands that send
 * events can complete. The last theory checks how the machine's states, such as Off or Executing,
 * map to the published states, such as startup or busy, that GetStatus reports.
 */
using Quasavel.SiLA.Common;
using Quasavel.SiLA.ServiceProvider;
using Quasavel.SiLA.ServiceProvider.Commands;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Xunit;

namespace Quasavel.Tests.SiLAServiceProvider
{
    /// <summary> Stands for the client's event receiver; the state machine only needs it to answer. </summary>
    public class NullEventReceiverProxy : ISiLAEventReceiverProxy
    {
        public string EventReceiverUri { get; set; }
        public SiLAReturnValue DataEvent(int requestId, string dataValue) { return new SiLAReturnValue(); }
        public SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask) { return new SiLAReturnValue(); }
        public SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData) { return new SiLAReturnValue(); }
        public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription) { return new SiLAReturnValue(); }
    }

    public class SiLAStateMachineTests
    {
        private static SiLAStateMachineContext CreateContext(State initialState)
        {
            // The device id "dev" is the one GetStatusAnswersPublishedState expects back from
            // GetStatus.
            return new SiLAStateMachineContext(new DriverConfiguration(14, "dev", "loopback"), new NullEventReceiverProxy(), initialState);
        }

        /// <summary> Handles the command as the service does and waits for its asynchronous part. </summary>
        private static int Run(ISiLAStateMachineContext context, string command, int requestId = 1, string lockId = "")
        {
            var factory = new CommandFactory();
            ISiLACommand silaCommand;
            // Any name not listed falls to the default branch and becomes Abort; that is how the
            // "Abort" rows get their command.
            switch (command)
            {
                // The device id, event URI, PMS id and timeout are fixed values that these state
                // tests do not inspect.
                case "Reset": silaCommand = factory.CreateResetCommand(context, requestId, lockId, "dev", "http://localhost/events", "pms", "PT1S", false); break;
                case "Initialize": silaCommand = factory.CreateInitializeCommand(context, requestId, lockId); break;
                case "LockDevice": silaCommand = factory.CreateLockDeviceCommand(context, requestId, lockId, "PT1M", "http://localhost/events", "pms"); break;
                case "UnlockDevice": silaCommand = factory.CreateUnlockDeviceCommand(context, requestId, lockId); break;
                case "Pause": silaCommand = factory.CreatePauseCommand(context, requestId, lockId); break;
                case "DoContinue": silaCommand = factory.CreateDoContinueCommand(context, requestId, lockId); break;
                default: silaCommand = factory.CreateAbortCommand(context, requestId, lockId); break;
            }
            // The code is read before waiting, so it is the immediate answer, such as
            // AsynchronousCommandAccepted, not the outcome of the asynchronous part.
            int returnCode = context.HandleCommand(silaCommand).returnCode;
            // When the command has an asynchronous part, waiting for it here makes the caller's
            // state assertion see the state after that part ends.
            if (silaCommand.ExecuteAsyncPartTask != null)
            {
                silaCommand.ExecuteAsyncPartTask.Wait();
            }
            return returnCode;
        }

        [Theory]
        [InlineData(State.Off, "Reset", State.Standby)]
        [InlineData(State.Idle, "Reset", State.Standby)]
        [InlineData(State.Standby, "Initialize", State.Idle)]
        [InlineData(State.Standby, "LockDevice", State.Standby)]
        [InlineData(State.Idle, "Pause", State.Paused)]
        [InlineData(State.Paused, "DoContinue", State.Idle)]
        [InlineData(State.Executing, "Abort", State.Idle)]
        public void AcceptedCommandLeadsToItsState(State initialState, string command, State expectedState)
        {
            var context = CreateContext(initialState);

            // For example, Paused with DoContinue is accepted at once and reaches Idle only after
            // the asynchronous part, which Run has awaited.
            Assert.Equal(SiLAReturnCodes.AsynchronousCommandAccepted, Run(context, command));
            Assert.Equal(expectedState, context.StateMachine.State);
        }

        /// <summary>
        /// The rows separate the refusal reasons: a state that forbids the command, the busy
        /// Locking state, and request id 0, each with its own code.
        /// </summary>
        [Theory]
        [InlineData(State.Off, "Initialize", 1, SiLAReturnCodes.CommandNotAllowedInThisState)]
        [InlineData(State.Idle, "Initialize", 1, SiLAReturnCodes.CommandNotAllowedInThisState)]
        [InlineData(State.Locking, "Initialize", 1, SiLAReturnCodes.DeviceIsBusyDueToOtherCommandExecution)]
        [InlineData(State.Standby, "Pause", 1, SiLAReturnCodes.CommandNotAllowedInThisState)]
        [InlineData(State.Standby, "Initialize", 0, SiLAReturnCodes.ErrorOnRequestId)]
        public void RefusedCommandKeepsStateAndAnswersItsCode(State initialState, string command, int requestId, int expectedCode)
        {
            var context = CreateContext(initialState);

            Assert.Equal(expectedCode, Run(context, command, requestId));
            // A refused command must leave the machine in the state it started in.
            Assert.Equal(initialState, context.StateMachine.State);
        }

        [Fact]
        public void LockedDeviceTakesCommandsWithItsLockIdOnly()
        {
            var context = CreateContext(State.Standby);

            // Locks from Standby with lock id "L1"; after that, commands carrying any other lock
            // id, even UnlockDevice, are refused with ErrorOnLockId.
            Run(context, "LockDevice", lockId: "L1");
            Assert.True(context.IsLocked());
            Assert.Equal(SiLAReturnCodes.ErrorOnLockId, Run(context, "Initialize", lockId: "other"));
            Assert.Equal(SiLAReturnCodes.ErrorOnLockId, Run(context, "UnlockDevice", lockId: "other"));
            // GetStatus is handled directly and without a lock id, yet it still succeeds on the
            // locked device and reports Locked as true.
            IGetStatusCommand status = new CommandFactory().CreateGetStatusCommand(context, 1);
            Assert.Equal(SiLAReturnCodes.Success, context.HandleCommand(status).returnCode);
            Assert.True(status.Locked);
            // Only the matching lock id "L1" releases the lock.
            Assert.Equal(SiLAReturnCodes.AsynchronousCommandAccepted, Run(context, "UnlockDevice", lockId: "L1"));
            Assert.False(context.IsLocked());
        }

        [Theory]
        [InlineData(State.Off, State.startup)]
        [InlineData(State.Locking, State.standby)]
        [InlineData(State.Executing, State.busy)]
        [InlineData(State.Aborting, State.busy)]
        [InlineData(State.ErrorRecoveryRequired, State.inError)]
        public void GetStatusAnswersPublishedState(State machineState, State publishedState)
        {
            // Executing and Aborting both map to busy, so the published state alone cannot tell
            // them apart.
            var context = CreateContext(machineState);
            IGetStatusCommand command = new CommandFactory().CreateGetStatusCommand(context, 1);

            Assert.Equal(SiLAReturnCodes.Success, context.HandleCommand(command).returnCode);
            Assert.Equal(publishedState, command.State);
            Assert.Equal("dev", command.DeviceId);
        }
    }
}
