/*
 * Defines the numeric SiLA return codes, their message texts, and a lookup of which code a command
 * gets in a given device state. GetReturnCode maps the state to a row and the command name to a
 * column of the returnCodes table and returns that cell. Command names not listed in the switch
 * share column 6, the column for other commands. SiLAReturnCode repeats some of these values under
 * other names.
 */
using System;
using System.Collections.Generic;

namespace Quasavel.SiLA.Common
{
    public static class SiLAReturnCodes
    {
        //true return codes:
        public const int Success = 1;
        public const int AsynchronousCommandAccepted = 2;
        public const int AsynchronousCommandHasFinished = 3;

        //fail/inconclusive return codes:
        public const int DeviceIsBusyDueToOtherCommandExecution = 4; // SiLA Service feature v1.0 defines this as only applicable for Lock/Unlock commands, but we apply it for every command. So lab device can't execute everything in parallel by default.
        public const int ErrorOnLockId = 5;
        public const int ErrorOnRequestId = 6;
        public const int ErrorOnDeviceId = 7;
        public const int ErrorOnCertificateCheck = 8;
        public const int CommandNotAllowedInThisState = 9;
        public const int ErrorInDataSentToEventReceiver = 10;
        public const int InvalidCommandParameter = 11;
        public const int FinishedWithWarning = 12;
        public const int CommandUnexecutedDeQueuedDueToErrorInPreviousCommandExecution = 13;
        /// <summary>
        /// FatalError is not a key of SiLAReturnCodeToMessageMapping, so reading it there with the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public const int FatalError = 1000000; // "First million for devices, second million validation layer, third for client."

        /// <summary>
        /// Extension on State, so callers write state.GetReturnCode(name). For example idle is row
        /// 4 and Pause column 9, giving AsynchronousCommandAccepted (2); busy is row 1 and an
        /// unlisted name such as "Dispense" falls to column 6, giving
        /// DeviceIsBusyDueToOtherCommandExecution (4). Unknown states and null or blank names throw
        /// instead.
        /// </summary>
        public static int GetReturnCode(this State state, string commandName)
        {
            var stateIndex = GetStateIndex(state);
            var commandIndex = GetCommandIndex(commandName);
            return returnCodes[stateIndex, commandIndex];
        }

        /// <summary>
        /// Gives the text for codes 1 through 13.
        /// </summary>
        public static readonly Dictionary<int, string> SiLAReturnCodeToMessageMapping =
            new Dictionary<int, string>
            {
                {Success, "Success"},
                {AsynchronousCommandAccepted, "Asynchronous command accepted"},
                {AsynchronousCommandHasFinished, "Asynchronous command has finished"},
                {DeviceIsBusyDueToOtherCommandExecution, "Device is busy due to other command execution"},
                {ErrorOnLockId , "The device is locked and the given lockId does not match the current one. Therefore the command is rejected. The state of the device isn't changed"},
                {ErrorOnRequestId, "The requestId has an invalid value"},
                {ErrorOnDeviceId, "The deviceId is invalid"},
                {ErrorOnCertificateCheck, "Error on certificate check"},
                {CommandNotAllowedInThisState,"Command not allowed in this state"},
                {ErrorInDataSentToEventReceiver, "Error in Data sent to Event Receiver"},
                {InvalidCommandParameter, "Invalid command parameter"},
                {FinishedWithWarning, "Finished with warning"},
                {CommandUnexecutedDeQueuedDueToErrorInPreviousCommandExecution, "Command unexecuted de-queued due to error in previous command execution"},
            };

        /// <summary> 2D array containing SiLA return codes indexed by state first, command name second. </summary>
        private static int[,] returnCodes = new int[,]
        {
            /*      Abort	DoContinue	            GetDeviceIdentification	            GetStatus	            Initialize	            LockDevice	            (other commands)	SetConfiguration	GetConfiguration	        Pause	Reset	UnlockDevice    */
            {DeviceIsBusyDueToOtherCommandExecution	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,DeviceIsBusyDueToOtherCommandExecution	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {AsynchronousCommandAccepted	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,DeviceIsBusyDueToOtherCommandExecution	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,DeviceIsBusyDueToOtherCommandExecution	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,DeviceIsBusyDueToOtherCommandExecution	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,DeviceIsBusyDueToOtherCommandExecution	,DeviceIsBusyDueToOtherCommandExecution	,CommandNotAllowedInThisState	,DeviceIsBusyDueToOtherCommandExecution	,DeviceIsBusyDueToOtherCommandExecution	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,DeviceIsBusyDueToOtherCommandExecution},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,AsynchronousCommandAccepted	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,AsynchronousCommandAccepted},
            {CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,Success	,Success	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,CommandNotAllowedInThisState	,AsynchronousCommandAccepted	,CommandNotAllowedInThisState}
        };

        /// <summary> Gets the index of an input argument 'state' for the return code lookup table. </summary>
        /// <param name="state"> The state to use. </param>
        /// <returns> The state index. </returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static int GetStateIndex(State state)
        {
            // These indexes must follow the table's 13 rows in order; reordering either one
            // without the other returns codes for the wrong state.
            switch (state)
            {
                case State.aborting: return 0;
                // busy is the only row where Abort is accepted; aborting answers it as busy and
                // every other state rejects it.
                case State.busy: return 1;
                case State.continuing: return 2;
                case State.errorHandling: return 3;
                // idle is the only row that accepts Pause and unlisted commands (column 6).
                case State.idle: return 4;
                case State.inError: return 5;
                case State.initializing: return 6;
                // paused is the only row where DoContinue is accepted; continuing and pausing
                // answer it as busy.
                case State.paused: return 7;
                case State.pausing: return 8;
                case State.resetting: return 9;
                // standbyExecutingCommand comes before standby, so its row is 10; it answers
                // Initialize, LockDevice, SetConfiguration, GetConfiguration and UnlockDevice as
                // busy, while standby (row 11) accepts them asynchronously.
                case State.standbyExecutingCommand: return 10;
                case State.standby: return 11;
                case State.startup: return 12;
                // Any State value outside these 13 cases, such as an undefined integer cast to
                // State, throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary> Gets the index of an input argument 'commandName' for the return code lookup table. </summary>
        /// <param name="commandName"> The command name to use. </param>
        /// <returns> The commands index. </returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        private static int GetCommandIndex(string commandName)
        {
            // These indexes must follow the table's 12 columns, with 6 kept for every unlisted
            // name. Matching is exact and case-sensitive, so "abort" lands in column 6. In every
            // row GetDeviceIdentification and GetStatus give Success, and Reset is accepted
            // asynchronously in every state except resetting.
            switch (commandName)
            {
                case "Abort": return 0;
                case "DoContinue": return 1;
                case "GetDeviceIdentification": return 2;
                case "GetStatus": return 3;
                case "Initialize": return 4;
                case "LockDevice": return 5;
                case "SetConfiguration": return 7;
                case "GetConfiguration": return 8;
                case "Pause": return 9;
                case "Reset": return 10;
                case "UnlockDevice": return 11;
                default:
                    // A null name matches no case and comes here, where it is rejected before the
                    // blank test.
                    if (commandName == null) throw new ArgumentNullException();
                    // Empty or whitespace-only names are rejected; any other unlisted name leaves
                    // the switch and gets column 6.
                    if (String.IsNullOrWhiteSpace(commandName) || commandName == String.Empty) throw new ArgumentException();
                    break;
            }
            return 6;
        }
    }

    /// <summary>
    /// The codes of <see cref="SiLAReturnCodes"/> under the names some callers use.
    /// </summary>
    public static class SiLAReturnCode
    {
        /// <summary>
        /// Success and SUCCESS are both 1; INVALID_LOCKIDENTIFIER is 5.
        /// </summary>
        public const int Success = SiLAReturnCodes.Success;
        public const int SUCCESS = SiLAReturnCodes.Success;
        public const int INVALID_LOCKIDENTIFIER = SiLAReturnCodes.ErrorOnLockId;
    }
}
