/*
 * Runs SiLA device commands through a service provider proxy and collects their results from an
 * event receiver. Connect parses the WSDL at a base URI first, so the SiLA namespace is known, and
 * then subscribes the data and response handlers and starts the receiver. Each command gets a
 * fresh request id from a shared counter before it is sent. Commands that are accepted
 * asynchronously stay in a concurrent dictionary keyed by that id until a response event stores
 * their final return value, which waiting threads observe under a shared monitor lock. After
 * Dispose, the connect, execute and wait methods throw ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class SiLADeviceProxy : ISiLADeviceProxy, ISiLADeviceInfo, IDisposable
    {
        /// <summary>
        /// Last request id handed out; it starts at 0, so the first command gets id 1.
        /// </summary>
        private int requestId;
        private readonly object requestIdLock = new object();
        private readonly object responseLock = new object();
        /// <summary>
        /// Holds asynchronously running commands until their result is collected; data and response
        /// events whose id is not in here are ignored.
        /// </summary>
        private ConcurrentDictionary<int, ISiLACommand> commandsToWaitFor = new ConcurrentDictionary<int, ISiLACommand>();
        private bool disposed = false;

        public ISiLAServiceProviderProxy ServiceProvider { get; private set; }

        public IEventReceiver EventReceiver { get; private set; }

        public string LockId { get; set; }
        public string DeviceId { get; set; }

        /// <summary>
        /// Read through from the receiver on each access rather than cached.
        /// </summary>
        public Uri EventReceiverUri => EventReceiver.EventReceiverUri;

        public string PmsId { get; set; }
        public Duration ErrorHandlingTimeout { get; set; }
        public bool SimulationMode { get; set; }
        public IDictionary<string, MethodInfo> Commands => ServiceProvider.Commands;

        /// <summary>
        /// Builds the concrete provider and receiver; the internal overload accepts substitutes.
        /// </summary>
        public SiLADeviceProxy() : this(new SiLAServiceProviderProxy(), new EventReceiver()) { }

        internal SiLADeviceProxy(ISiLAServiceProviderProxy serviceProvider, IEventReceiver eventReceiver)
        {
            ServiceProvider = serviceProvider;
            EventReceiver = eventReceiver;
            Init();
        }

        /// <summary>
        /// Defaults before connecting: empty ids, a 25-second error handling timeout and simulation
        /// off.
        /// </summary>
        private void Init()
        {
            LockId = String.Empty;
            DeviceId = String.Empty;
            PmsId = String.Empty;
            ErrorHandlingTimeout = Duration.FromSeconds(25);
            SimulationMode = false;
        }

        /// <summary>
        /// If the receiver is already started, StartEventReceiver throws, but only after the WSDL
        /// has been parsed again.
        /// </summary>
        public void Connect(Uri wsdlBaseUri)
        {
            ThrowIfDisposed();
            ServiceProvider.ParseWsdl(wsdlBaseUri);
            StartEventReceiver();
        }

        public void Disconnect()
        {
            ThrowIfDisposed();
            EventReceiver.Stop();
            EventReceiver.DataEventHandler -= DataEvent;
            EventReceiver.ResponseEventHandler -= ResponseEvent;
        }

        /// <summary>
        /// The handlers are attached before Start so that events arriving right after the receiver
        /// starts reach this proxy.
        /// </summary>
        private void StartEventReceiver()
        {
            ThrowIfConnected();
            EventReceiver.DataEventHandler += DataEvent;
            EventReceiver.ResponseEventHandler += ResponseEvent;
            EventReceiver.Start(ServiceProvider.SiLANamespace);
        }

        /// <summary>
        /// The command is not registered in commandsToWaitFor, so any events for its id are
        /// dropped; only the provider's direct reply is kept.
        /// </summary>
        public SiLAReturnValue Execute(ISyncSiLACommand command)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            command.OnBeforeSendHook(NewUniqueRequestId(), this);
            command.SyncReturnValue = ServiceProvider.ExecuteCommand(command.Name, command.Parameters);
            command.OnAfterSyncResponseReceivedHook();
            return command.SyncReturnValue;
        }

        public SiLAReturnValue Execute(ISiLACommand command)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            // An infinite timeout means the call returns only once a response for this command
            // arrives.
            return Execute(command, Timeout.InfiniteTimeSpan);
        }

        public SiLAReturnValue Execute(ISiLACommand command, TimeSpan timeout)
        {
            ThrowIfDisposed();
            ThrowIfNotConnected();
            // The immediate reply is what gets returned; the final result stays on
            // command.AsyncReturnValue. If the command finished synchronously, the wait below
            // finds no entry and returns at once.
            var returnValue = ExecuteAsync(command);
            WaitForExecutionFinished(command, timeout);
            return returnValue;
        }

        public SiLAReturnValue ExecuteAsync(ISiLACommand command)
        {
            ThrowIfDisposed();
            // The hook assigns RequestId, which must happen before it is used as the dictionary
            // key.
            command.OnBeforeSendHook(NewUniqueRequestId(), this);
            // Registering before sending lets a response that arrives before ExecuteCommand
            // returns still find the command.
            if (!commandsToWaitFor.TryAdd(command.RequestId, command))
            {
                throw new InvalidOperationException($"Unable to add command {command}");
            }
            try
            {
                command.SyncReturnValue = ServiceProvider.ExecuteCommand(command.Name, command.Parameters);
            }
            catch
            {
                // A command that could not be sent waits for nothing.
                commandsToWaitFor.TryRemove(command.RequestId, out _);
                throw;
            }
            // if command.SyncReturnValue.ReturnCode != AsynchronousCommandAccepted => Command already finished as SiLASyncCommand
            if (command.SyncReturnValue.returnCode != SiLAReturnCodes.AsynchronousCommandAccepted)
            {
                commandsToWaitFor.TryRemove(command.RequestId, out command);
            }
            return command.SyncReturnValue;
        }

        public SiLAReturnValue WaitForExecutionFinished(ISiLACommand command)
        {
            return WaitForExecutionFinished(command, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Every response wakes all waiting loops, and each looks for its own command. The timeout
        /// restarts on each wake-up rather than bounding the whole wait, and a TimeSpan of -1 ms
        /// waits forever.
        /// </summary>
        public SiLAReturnValue WaitForExecutionFinished(ISiLACommand command, TimeSpan timeout)
        {
            ThrowIfDisposed();
            // Commands that finished synchronously, were already collected or failed to send give
            // null instead of blocking.
            if (!commandsToWaitFor.ContainsKey(command.RequestId))
            {
                return null;
            }
            lock (responseLock)
            {
                do
                {
                    // This is checked before the first Wait, so a result stored before this thread
                    // took the lock is still seen.
                    if (commandsToWaitFor[command.RequestId].AsyncReturnValue != null)
                    {
                        commandsToWaitFor.TryRemove(command.RequestId, out _);
                        return command.AsyncReturnValue;
                    }
                }
                while (Monitor.Wait(responseLock, timeout));
            }
            // Reached only when Monitor.Wait returns false, that is, when a full timeout passed
            // with no pulse.
            throw new TimeoutException(command.ToString());
        }

        private void DataEvent(int requestId, string dataValue)
        {
            if (commandsToWaitFor.TryGetValue(requestId, out var command))
            {
                // Data chunks are appended in the order the handler runs, and no lock is taken
                // here.
                command.ReceivedDataRaw.Add(dataValue);
            }
        }

        /// <summary>
        /// The return value is stored under the lock that the waiters wait on, so a woken waiter
        /// always finds it.
        /// </summary>
        private void ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData)
        {
            if (commandsToWaitFor.TryGetValue(requestId, out var command))
            {
                // Response data joins the raw list before the return value is published, so a
                // woken waiter sees both.
                command.ReceivedDataRaw.Add(responseData);
                lock (responseLock)
                {
                    command.AsyncReturnValue = returnValue;
                    Monitor.PulseAll(responseLock);
                }
            }
        }

        private int NewUniqueRequestId()
        {
            lock (requestIdLock)
            {
                // Interlocked.Increment wraps from int.MaxValue to int.MinValue after about 2^31
                // commands.
                return Interlocked.Increment(ref requestId);
            }
        }

        private void ThrowIfConnected()
        {
            if (EventReceiver.IsStarted == true)
            {
                throw new InvalidOperationException(
                    string.Format("This {0} is already connected. Invoke Disconnect() first.", GetType().Name));
            }
        }

        private void ThrowIfNotConnected()
        {
            if (EventReceiver.IsStarted == false)
            {
                throw new InvalidOperationException(
                    string.Format("This {0} is not connected. Invoke Connect() first.", GetType().Name));
            }
        }

        private void ThrowIfDisposed ()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Only the first call disposes the receiver, and later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                EventReceiver.Dispose();
            }
        }
    }
}
