using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.Common.ServiceHosting;

namespace Quasavel.SiLA.ServiceConsumer {
	/// <summary>
	/// With a single instance, WCF dispatches every event call to this one object, so handlers may
	/// run on several threads at once.
	/// </summary>
	[ServiceBehavior(Name = "EventReceiver"
		, InstanceContextMode = InstanceContextMode.Single
		)]
	internal sealed class EventReceiver : ISiLAEventReceiver, IDisposable, IEventReceiver {
		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		/// <value>
		/// The host.
		/// </value>
		public string Host {
			get { return host; }
			set {
				this.host = value;
			}
		}

		/// <summary>
		/// Gets or sets the port.
		/// </summary>
		/// <value>
		/// The port.
		/// </value>
		public int Port {
			get { return this.port; }
			set {
				this.port = value;
			}
		}

		/// <summary>
		/// Gets the event receiver URI.
		/// </summary>
		/// <value>
		/// The event receiver URI.
		/// </value>
		public Uri EventReceiverUri { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is started.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is started; otherwise, <c>false</c>.
		/// </value>
		public bool IsStarted { get; private set; }

		/// <summary>
		/// Occurs when a data event is received.
		/// </summary>
		public event Action<int, string> DataEventHandler;

		/// <summary>
		/// Occurs when a error event is received.
		/// </summary>
		public event Action<int, SiLAReturnValue, string> ErrorEventHandler;

		/// <summary>
		/// Occurs when a response event is received.
		/// </summary>
		public event Action<int, SiLAReturnValue, string> ResponseEventHandler;

		/// <summary>
		/// Occurs when a status event is received.
		/// </summary>
		public event Action<string, SiLAReturnValue, string> StatusEventHandler;

		/// <summary>
		/// Starts the service host.
		/// </summary>
		/// <param name="silaNamespace">The sila namespace.</param>
		public void Start(string silaNamespace) {
			ThrowIfDisposed();
			ThrowIfStarted();

			SiLAServiceHosting serviceHosting = new SiLAServiceHosting("SiLAEventReceiver");

			IDynamicAssemblyGenerator generator = new DynamicAssemblyGenerator(null);
			// The types are generated for the device's namespace so the hosted contract matches
			// what the device calls.
			var typesDictionary = generator.GenerateTypes(silaNamespace);

			// The generated wrapper takes the generated contract, so this receiver is handed over as one.
			var receiver = new EventReceiverContractProxy(typesDictionary[typeof(ISiLAEventReceiver)], typesDictionary[typeof(SiLAReturnValue)], this).GetTransparentProxy();
			var wrapperInstance = Activator.CreateInstance(typesDictionary[typeof(EventReceiverWrapper)], receiver);

			eventReceiverHost = serviceHosting.CreateBaseSiLAServiceProviderHost(GetEventReceiverUri(), wrapperInstance, typesDictionary[typeof(ISiLAEventReceiver)], 1024);
			eventReceiverHost.Open();
			// Read after Open, because the actual listener URI is only known once the host is
			// open.
			EventReceiverUri = eventReceiverHost.ChannelDispatchers.First().Listener.Uri;

			// Set only after Open succeeds, so a failed Start can be retried.
			IsStarted = true;
		}

		/// <summary>
		/// Stops the service host.
		/// </summary>
		public void Stop() {
			ThrowIfDisposed();

			// Close the event receiver Host
			if (eventReceiverHost != null) {
				// The host is closed but kept; a later Start replaces it with a new one.
				eventReceiverHost.Close();
			}
			IsStarted = false;
		}

		/// <summary>
		/// Gets the URI of the event receiver.
		/// </summary>
		/// <returns></returns>
		private string GetEventReceiverUri() {
			// The GUID gives each Start a distinct path, so the URI changes on every start even on
			// the same port.
			return string.Concat("http://", host, ":", port, "/SiLAEventReceiver/", Guid.NewGuid());
		}

		/// <summary>
		/// Handles the data event received from a device.
		/// </summary>
		/// <param name="requestId">The id of the command that raised the event.</param>
		/// <param name="dataValue">The data.</param>
		/// <returns>Return value sent back to the device.</returns>
		public SiLAReturnValue DataEvent(int requestId, string dataValue) {
			// Handlers are optional; the device always gets a success reply, and an exception from
			// a handler propagates out of the call instead.
			if (DataEventHandler != null) {
				DataEventHandler(requestId, dataValue);
			}

			return CreateReturnValueToDevice();
		}

		/// <summary>
		/// Handles the error event received from a device.
		/// </summary>
		/// <param name="requestId">The id of the command that raised the event.</param>
		/// <param name="returnValue">The information about the error.</param>
		/// <returns>
		/// Return value sent back to the device.
		/// </returns>
		public SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask) {
			if (ErrorEventHandler != null) {
				// continuationTask goes to the handler by value, so the ref value returned to the
				// device is the one it sent.
				ErrorEventHandler(requestId, returnValue, continuationTask);
			}

			return CreateReturnValueToDevice();
		}

		/// <summary>
		/// Handles the response event received from a device.
		/// </summary>
		/// <param name="requestId">The id of the command that raised the event.</param>
		/// <param name="returnValue">The return value from the device command.</param>
		/// <param name="responseData">The response data.</param>
		/// <returns>
		/// Return value sent back to the device.
		/// </returns>
		public SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData) {
			if (ResponseEventHandler != null) {
				ResponseEventHandler(requestId, returnValue, responseData);
			}

			return CreateReturnValueToDevice();
		}

		/// <summary>
		/// Handles a status event received from a device.
		/// </summary>
		/// <param name="deviceId">The id of the device.</param>
		/// <param name="returnValue">The return value.</param>
		/// <param name="eventDescription">The event description.</param>
		/// <returns>
		/// Return value sent back to the device.
		/// </returns>
		public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription) {
			if (StatusEventHandler != null) {
				StatusEventHandler(deviceId, returnValue, eventDescription);
			}

			return CreateReturnValueToDevice();
		}

		/// <summary>
		/// Creates the return value to device.
		/// </summary>
		/// <returns></returns>
		private SiLAReturnValue CreateReturnValueToDevice() {
			SiLAReturnValue silaReturnValue = new SiLAReturnValue();
			// Every reply reports Success with zero duration, whatever the event carried.
			silaReturnValue.returnCode = SiLAReturnCodes.Success;
			silaReturnValue.message = SiLAReturnCodes.SiLAReturnCodeToMessageMapping[silaReturnValue.returnCode];
			silaReturnValue.duration = Duration.FromSeconds(0).GetISO8601Duration();
			// deviceClass is 0 unless assigned; this class never assigns it.
			silaReturnValue.deviceClass = deviceClass;

			return silaReturnValue;
		}

		/// <summary>
		/// Throws if the event receiver is started.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown when the service is started</exception>
		private void ThrowIfStarted() {
			if (IsStarted) {
				throw new System.InvalidOperationException("EventReceiver is already started");
			}
		}

		/// <summary>
		/// Throws if we are disposed.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException"></exception>
		private void ThrowIfDisposed() {
			if (disposed) {
				throw new System.ObjectDisposedException(this.GetType().FullName);
			}
		}

		/// <summary>
		/// Implement IDisposable.
		/// Do not make this method virtual.
		/// A derived class should not be able to override this method.
		/// </summary>
		public void Dispose() {
			// Repeated Dispose calls do nothing; Start and Stop after Dispose throw
			// ObjectDisposedException.
			if (!disposed) {
				// Release managed Resoruces
				disposed = true;

				// Close the host thats hosting the event receiver
				if (eventReceiverHost != null) {
					eventReceiverHost.Close();
				}
			}
		}

		#region private fields
		/// <summary>
		/// Defaults to this machine's name and port 49781; change them before Start, as they are
		/// read only when the URI is built.
		/// </summary>
		private string host = Dns.GetHostName(); // The host of the event receiver
		private int port = 49781;   // The port of the event receiver
		private int deviceClass;
		private ServiceHost eventReceiverHost;
		private bool disposed; // To detect redundant calls
		#endregion
	}
}
