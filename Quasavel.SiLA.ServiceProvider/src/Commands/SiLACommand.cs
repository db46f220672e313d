/*
 * Runs a SiLA command in two phases against a shared state machine context. The synchronous phase
 * checks whether the state machine can fire the command's trigger. If so, it calls the optional
 * synchronous callback and fires either the trigger or a failure trigger, then returns an
 * immediate reply. The asynchronous phase runs on a task under the context's async lock. It calls
 * the async callback, sends data events, runs the subclass hooks and sends the response event with
 * the elapsed time. Callbacks are reached by reflection on CallbackMethodsObject, and their
 * exceptions are turned into return codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.ServiceProvider.Exceptions;
using Quasavel.SiLA.ServiceProvider.Helpers;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Stateless;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
    internal abstract class SiLACommand : ISiLACommand
    {
        /// <summary>
        /// Started in AsyncPreparation and stopped in AsyncSendResponse, so the reported time
        /// includes the async callback and the sending of data events.
        /// </summary>
        private Stopwatch stopwatch = null;

        public abstract string Name { get; }

        protected ISiLAStateMachineContext Context { get; private set; }
        /// <summary>
        /// Subclasses supply the trigger that moves the state machine for this command; it is fired
        /// with the command itself as its parameter.
        /// </summary>
        protected abstract StateMachine<Common.State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger { get; }

        public int RequestId { get; set; }
        public string LockId { get; private set; }

        /// <summary>
        /// Set only by the async phase; true when the async callback threw anything other than a
        /// recoverable callback error.
        /// </summary>
        public bool IsAsyncPartExecutionUnrecoverableErrorOccured { get; protected set; }

        public Task ExecuteAsyncPartTask { get; private set; }

        public object CallbackMethodsObject { get; set; }

        public MethodInfo SyncCallbackMethodInfo { get; set; }

        public MethodInfo AsyncCallbackMethodInfo { get; set; }


        /// <summary>
        /// Extra arguments passed to the callbacks after the context; never null once constructed.
        /// </summary>
        public object[] Parameters { get; set; }

        /// <summary>
        /// Constructor of <see cref="SiLACommand"/> class.
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="requestId"></param>
        /// <param name="lockId"></param>
        public SiLACommand(ISiLAStateMachineContext stateMachine, int requestId, string lockId)
        {
            this.Context = stateMachine;
            this.RequestId = requestId;
            this.LockId = lockId;

            Parameters = new object[] {};
        }

        /// <summary>
        /// The reply starts as "asynchronous command accepted" with the callback's default
        /// duration. A rejected trigger replaces this with the current state's code for this
        /// command name, and a failing sync callback replaces it with its own code.
        /// </summary>
        public SiLAReturnValue ExecuteSyncPart()
        {
            var silaContext = this.SyncPreparation();

            if (SyncExecuteExtensionAllowed(silaContext))
            {
                SyncExecuteCommandSpecificPart(silaContext);
            }

            return silaContext.CreateResponse();
        }

        /// <summary>
        /// A recoverable callback error still counts as success, so the command trigger fires while
        /// the reply carries the exception's code and message.
        /// </summary>
        private void SyncExecuteCommandSpecificPart(SyncCallbackSiLAContext silaContext)
        {
            if (SyncIsCommandExecutionAllowed(silaContext))
            {
                bool isSuccess = this.InvokeSiLAExtensionCallback(this.SyncCallbackMethodInfo, silaContext);

                // One thread at a time fires the state machine: the async part fires its own
                // triggers from its task.
                lock (this.Context.StateMachine)
                {
                    if (isSuccess)
                    {
                        this.Context.StateMachine.Fire(this.CommandTrigger, this);
                    }
                    else
                    {
                        this.Context.StateMachine.Fire(Trigger.CommandExecutionFailed);
                    }
                }
            }
        }

        private SyncCallbackSiLAContext SyncPreparation()
        {
            var silaContext = new SyncCallbackSiLAContext(RequestId, LockId, this.Context.DriverConfiguration, this.Context.StateMachineInfo);

            // The duration is read from the callback's attribute, not measured, because this reply
            // goes out before the work runs.
            silaContext.Duration = this.GetDefaultDuration();

            silaContext.SetReturnCodeAndMessage(SiLAReturnCodes.AsynchronousCommandAccepted);

            return silaContext;
        }

        private Duration GetDefaultDuration()
        {
            // The sync callback's attribute takes precedence; the async callback is used only when
            // no sync callback is set.
            var methodInfo = this.SyncCallbackMethodInfo != null ? this.SyncCallbackMethodInfo : this.AsyncCallbackMethodInfo;

            if (methodInfo == null)
            {
                return Duration.FromSeconds(0);
            }

            var customAttributes = methodInfo.GetCustomAttributes(typeof(DefaultDurationAttribute), true);

            // Zero or several matching attributes (inherited ones included) both fall back to a
            // duration of 0 seconds.
            if (customAttributes.Length == 1)
            {
                return (customAttributes[0] as DefaultDurationAttribute).Duration;
            }

            return Duration.FromSeconds(0);
        }

        private bool SyncExecuteExtensionAllowed(SyncCallbackSiLAContext silaContext)
        {
            if (this.Context.StateMachine.CanFire(this.CommandTrigger.Trigger))
            {
                return true;
            }

            // The state object maps the command name to the return code explaining why the command
            // is not accepted in that state.
            int returnCode = this.Context.StateMachine.State.GetReturnCode(this.Name);
            silaContext.SetReturnCodeAndMessage(returnCode);

            return false;
        }

        /// <summary>
        /// Subclasses override this to refuse execution after the trigger check. When it returns
        /// false, no callback runs and no trigger fires.
        /// </summary>
        protected virtual bool SyncIsCommandExecutionAllowed(SyncCallbackSiLAContext silaContext)
        {
            return true;
        }

        /// <summary>
        /// Holding AsyncExecutionLock for the whole task makes the async parts sharing one context
        /// run one after another. The state machine lock is taken only around the hooks, so the
        /// callback and the network sends do not block sync calls.
        /// </summary>
        public virtual void ExecuteAsyncPart()
        {
            this.ExecuteAsyncPartTask = Task.Factory.StartNew(() =>
                {
                    lock (this.Context.AsyncExecutionLock)
                    {
                        try
                        {
                            // The lock timeout is restarted when the async work begins.
                            this.Context.LockTimeoutTimerReset();
                            var silaContext = this.AsyncPreparation();
                            lock (this.Context.StateMachine)
                            {
                                this.AsyncBeforeSendResponse(silaContext);
                            }
                            this.AsyncSendResponse(silaContext);
                            lock (this.Context.StateMachine)
                            {
                                this.AsyncAfterSendResponse(silaContext);
                            }
                        }
                        catch (Exception ex)
                        {
                            SiLAServiceProviderLogger.LogError(ex);
                            // The exception is rethrown after logging, so ExecuteAsyncPartTask
                            // ends faulted and callers awaiting it see the error.
                            throw ex;
                        }
                    }
                });
        }

        private AsyncCallbackSiLAContext AsyncPreparation()
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();

            var silaContext = new AsyncCallbackSiLAContext(RequestId, LockId, this.Context.DriverConfiguration, this.Context.StateMachineInfo);

            // The default "finished" code stays unless the callback sets another code or throws.
            silaContext.SetReturnCodeAndMessage(SiLAReturnCodes.AsynchronousCommandHasFinished);

            this.IsAsyncPartExecutionUnrecoverableErrorOccured = !this.InvokeSiLAExtensionCallback(this.AsyncCallbackMethodInfo, silaContext);

            // Data events go out only after a successful or recoverable callback, one call per
            // document with its inner XML, and always before the response event.
            if (!this.IsAsyncPartExecutionUnrecoverableErrorOccured && silaContext.DataEventData != null)
            {
                foreach (XmlDocument dataEventData in silaContext.DataEventData)
                {
                    this.Context.EventReceiverProxy.DataEvent(this.RequestId, dataEventData.InnerXml);
                }
            }

            return silaContext;
        }

        protected virtual void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
        {
        }

        private void AsyncSendResponse(AsyncCallbackSiLAContext silaContext)
        {
            // Relies on AsyncPreparation having created and started the stopwatch, which
            // ExecuteAsyncPart guarantees by calling it first.
            stopwatch.Stop();
            Context.EventReceiverProxy.SendResponseEvent(silaContext, stopwatch.Elapsed);
        }

        protected virtual void AsyncAfterSendResponse(AsyncCallbackSiLAContext silaContext)
        {
        }

        /// <summary>
        /// A missing callback counts as success. Only exceptions thrown inside the callback, which
        /// arrive wrapped as TargetInvocationException, are handled. Any other exception from
        /// Invoke propagates.
        /// </summary>
        private bool InvokeSiLAExtensionCallback(MethodInfo callbackMethodInfo, CallbackSiLAContext silaContext)
        {
            bool isSuccess = true;
            if (callbackMethodInfo == null)
            {
                return isSuccess;
            }

            try
            {
                // The context always goes first, followed by the command's parameters. For
                // example, Parameters {a, b} becomes {context, a, b}.
                var param = new object[Parameters.Length + 1];
                param[0] = silaContext;
                Array.Copy(Parameters, 0, param, 1, Parameters.Length);

                this.LogEnteringCallback(callbackMethodInfo);

                callbackMethodInfo.Invoke(CallbackMethodsObject, param);

                this.LogReturnedFromCallback(callbackMethodInfo);
            }
            catch (TargetInvocationException targetInvocationException)
            {
                isSuccess = HandleTargetInvocationException(targetInvocationException, callbackMethodInfo, silaContext);
            }

            return isSuccess;
        }

        private bool HandleTargetInvocationException(TargetInvocationException exception, MethodInfo callbackMethodInfo, CallbackSiLAContext silaContext)
        {
            LogExceptionFromCallback(callbackMethodInfo, exception);
            // The context message always becomes the callback's own exception message, whatever
            // its type.
            silaContext.Message = exception.InnerException.Message;

            var isSuccess = false;
            // A CallbackException supplies its own return code. It counts as success only when it
            // is also a RecoverableErrorException. Any other exception type becomes a fatal error
            // and a failure.
            if (exception.InnerException is CallbackException)
            {
                silaContext.ReturnCode = ((exception.InnerException) as CallbackException).ReturnCode;
                if (exception.InnerException is RecoverableErrorException)
                {
                    isSuccess = true;
                }
            }
            else
            {
                silaContext.ReturnCode = SiLAReturnCodes.FatalError;
            }
            
            return isSuccess;
        }

        /// <summary>
        /// Subclasses return their own name/value pairs here to have them appended to the verbose
        /// log line.
        /// </summary>
        protected virtual IDictionary<string, object> GetParametersNameValue()
        {
            return new Dictionary<string, object>();
        }

        public string GetShortLogMessage()
        {
            return (this.Name + " on device " + this.Context.DriverConfiguration.DeviceId);
        }

        /// <summary>
        /// The output looks like: Device ID: "D1", device address: "...", current state: "...",
        /// command: "DoContinue", requestId: 5. The lock ID follows only when it is not null, then
        /// one ", name: value" per parameter, with null values written as &lt;null&gt;.
        /// </summary>
        public string GetVerboseLogMessage()
        {
            var stringBuilder = new StringBuilder("Device ID: \"" + this.Context.DriverConfiguration.DeviceId + "\"");
            stringBuilder.Append(", device address: \"" + this.Context.DriverConfiguration.DeviceAddress + "\"");
            stringBuilder.Append(", current state: \"" + this.Context.StateMachine.State + "\"");
            stringBuilder.Append(", command: \"" + Name + "\", requestId: " + RequestId);

            if (LockId != null)
            {
                stringBuilder.Append(", lockId: \"" + LockId + "\"");
            }

            var parameters = this.GetParametersNameValue();
            foreach (var item in parameters)
            {
                string valueString;
                if (item.Value == null)
                {
                    valueString = "<null>";
                }
                else
                {
                    valueString = item.Value.ToString();
                }

                stringBuilder.Append(", " + item.Key + ": " + valueString);
            }

            return stringBuilder.ToString();
        }

        protected void LogEnteringCallback(MethodInfo methodInfo)
        {
            LogCallbackInvoke("entering callback", methodInfo);
        }

        protected void LogReturnedFromCallback(MethodInfo methodInfo)
        {
            LogCallbackInvoke("returned from callback", methodInfo);
        }

        protected void LogExceptionFromCallback(MethodInfo methodInfo, Exception exception)
        {
            var strException = string.Format("Device ID: \"" + this.Context.DriverConfiguration.DeviceId + ", {0} {1}.{2}: Message: {3}",
                                                "Exception in callback", methodInfo.DeclaringType.FullName, methodInfo.Name, exception.Message);

            // The inner exception's message is appended when present.
            if (exception.InnerException != null)
            {
                strException = strException + " InnerException: " + exception.InnerException.Message;
            }
            SiLAServiceProviderLogger.LogError(strException);
        }

        protected void LogCallbackInvoke(string prefix, MethodInfo methodInfo)
        {
            SiLAServiceProviderLogger.LogDebug(string.Format("Device ID: \"" + this.Context.DriverConfiguration.DeviceId + ", {0} {1}.{2}",
                                                            prefix, methodInfo.DeclaringType.FullName, methodInfo.Name));
        }
    }

    internal sealed class DoContinueCommand : SiLACommand, IDoContinueCommand
    {
        public override string Name
        {
            get { return "DoContinue"; }
        }

        protected override StateMachine<Common.State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
        {
            get { return this.Context.TriggerDoContinue; }
        }

        public DoContinueCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
            : base(silaStateMachine, requestId, lockId)
        {
        }

        /// <summary>
        /// This runs under the state machine lock, before the response event is sent, so the state
        /// has already changed when the receiver gets the response.
        /// </summary>
        protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
        {
            base.Context.StateMachine.Fire(Trigger.DoContinueOK);
        }
    }
}
