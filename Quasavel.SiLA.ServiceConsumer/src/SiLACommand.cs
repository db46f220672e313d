using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer {
	/// <summary>
	/// Representation of a command to a SiLA service
	/// </summary>
	public class SiLACommand : SiLACommandBase, ISiLACommand {
		private SiLAReturnValue asyncReturnValue;

		/// <summary>
		/// ReceivedDataRaw hands out this list itself, and it has no lock, unlike AsyncReturnValue.
		/// </summary>
		private IList<string> data = new List<string>();

		/// <summary>
		/// A dedicated lock object guards only AsyncReturnValue, so a read and a write from
		/// different threads each see a whole reference.
		/// </summary>
		private object asyncReturnValueLock = new object();

		/// <summary>
		/// Gets the received data.
		/// </summary>
		/// <value>
		/// The received data.
		/// </value>
		public IList<string> ReceivedDataRaw {
			get { return data; }
		}

		/// <summary>
		/// Gets or sets the return value from the asynchrony return event.
		/// </summary>
		/// <value>
		/// The asynchronous return value.
		/// </value>
		public SiLAReturnValue AsyncReturnValue {
			get {
				lock (asyncReturnValueLock) {
					return asyncReturnValue;
				}
			}
			set {
				lock (asyncReturnValueLock) {
					asyncReturnValue = value;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SiLACommand"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public SiLACommand(string name)
			: base(name) {
			// Added with Add, so this relies on the base constructor not having added lockId
			// already; the value stays null until OnBeforeSendHook fills it.
			Parameters.Add(ParameterName.LockId, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SiLACommand"/> class.
		/// </summary>
		/// <param name="command">The command.</param>
		public SiLACommand(MethodInfo command)
			: base(command) {
			// Runs after the base constructor has filled Parameters from the method, so lockId is
			// already present and this only checks that it is a string.
			ThrowIfParameterWrong(command.GetParameters(), ParameterName.LockId, typeof(string));
		}

		/// <summary>
		/// Called by the framework just before the commands sent.
		/// This can be used to e.g. change parameter values of the command.
		/// </summary>
		/// <param name="requestId">The request id provided by the framework, the same as <see cref="SiLACommand.RequestId"/>.</param>
		/// <param name="silaDeviceInfo">The information object of the device.</param>
		/// <remarks>To change any parameters of the command you can use the <see cref="Parameters"/> property.
		/// Changing any properties of the command can be handy to set the command values provided by the command retriever.</remarks>
		public void OnBeforeSendHook(int requestId, ISiLADeviceInfo silaDeviceInfo) {
			// Set first so ToString and the virtual hook see the framework's id.
			RequestId = requestId;

			// Change same parameters for regular commands

			this.Parameters[ParameterName.RequestId] = requestId;

			// Overwrites any lockId set in a constructor with the device's current value;
			// silaDeviceInfo must not be null here.
			this.Parameters[ParameterName.LockId] = silaDeviceInfo.LockId;

			// Called last, so overrides see the framework's requestId and lockId and may still
			// change them.
			OnBeforeSendHook(silaDeviceInfo);
		}

		/// <summary>
		/// Called just after the requestId is created.
		/// This is used inside the framework to set the parameters to the right values.
		/// Change as many parameter values as possible inside the command constructor instead of this method.
		/// This hook willl be called by <see cref="SiLACommand.OnBeforeSendHook"/> which will set a few parameters to the right values and then call this method.
		/// </summary>
		/// <param name="silaDeviceInfo">The sila device information.</param>
		/// <remarks>To change any parameters of the command you can use the <code>Parameters</code> property.
		/// Changing any properties of the command can be handy to set the command values provided by the command retriever.</remarks>
		protected virtual void OnBeforeSendHook(ISiLADeviceInfo silaDeviceInfo) {
		}
	}
}
