using System;

namespace Quasavel.SiLA.ServiceProvider
{
	/// <summary>
	/// Identifies a function as being a specific type of callback.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class SiLACommandCallbackAttribute : Attribute
	{
		/// <summary>
		/// Gets the command set of the command to which the function is to be a callback.
		/// </summary>
		public CommandSet CommandSet
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the type of callback that the function is.
		/// </summary>
		public CallbackType CallbackType
		{
			get;
			private set;
		}

		/// <summary>
		/// Defines if the synchronous parts allows calls that don't contain the actually locked ID
		/// </summary>
		public bool IgnoreLockId
		{
			// Settable as a named argument on the attribute, unlike CommandSet and CallbackType,
			// which are fixed in the constructor.
			get;
			set;
		}

		public SiLACommandCallbackAttribute(CommandSet commandSet, CallbackType callbackType)
		{
			this.CommandSet = commandSet;
			this.CallbackType = callbackType;
		}
	}
}
