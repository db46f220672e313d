using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer {
	/// <summary>
	/// Representation of a command to a SiLA service
	/// </summary>
	public abstract class SiLACommandBase {
		private string name;
		private IDictionary<string, object> parameters = new Dictionary<string, object>();

		/// <summary>
		/// Gets or sets the synchronous return value.
		/// </summary>
		/// <value>
		/// The synchronous return value.
		/// </value>
		public SiLAReturnValue SyncReturnValue { get; set; }

		/// <summary>
		/// Gets the name of the command.
		/// </summary>
		/// <value>
		/// The name of the command.
		/// </value>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Gets the request identifier.
		/// </summary>
		/// <value>
		/// The request identifier.
		/// </value>
		public int RequestId { get; protected set; }

		/// <summary>
		/// Gets the dictionary of parameters for the command.
		/// </summary>
		/// <value>
		/// The parameters.
		/// </value>
		public IDictionary<string, object> Parameters {
			get { return parameters; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SiLACommandBase"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public SiLACommandBase(string name) {
			this.name = name;
			// The name-only constructor seeds requestId with 0 so the key always exists;
			// OnBeforeSendHook later overwrites it through the indexer, so it must not be re-added
			// with Add.
			parameters.Add(ParameterName.RequestId, 0);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SiLACommandBase"/> class.
		/// </summary>
		/// <param name="command">The command.</param>
		public SiLACommandBase(MethodInfo command) {
			name = command.Name;

			// Check the format of the method info.
			// One parameter needs to be requestId with type int
			ParameterInfo[] paramInfos = command.GetParameters();

			// Validated before any parameter is added, so a method without an int requestId is
			// rejected with an empty dictionary left behind.
			ThrowIfParameterWrong(paramInfos, ParameterName.RequestId, typeof(int));

			// Add all parameters
			foreach (ParameterInfo paramInfo in paramInfos) {
				Type parameterType = paramInfo.ParameterType;
				// Value types get their default (0, false) because reflection cannot pass null for
				// them; reference types start as null. Entries follow the method's parameter
				// order.
				Parameters.Add(paramInfo.Name, parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null);
			}
		}

		/// <summary>
		/// Throws if an parameter is not matching the regular needs.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <param name="expectedParameterName">The parameter name which is expected in the parameters to make it an regular command e.g. requestId.</param>
		/// <param name="expectedType">The type of the expected parameter.</param>
		/// <exception cref="System.ArgumentException">Thrown if there is no parameter which matches.</exception>
		protected void ThrowIfParameterWrong(ParameterInfo[] parameters, string expectedParameterName, Type expectedType) {
			// Both name and exact type must match; a requestId declared as long or int? fails the
			// check.
			ParameterInfo parameterInfo = parameters.SingleOrDefault(p => p.Name == expectedParameterName && p.ParameterType == expectedType);

			if (parameterInfo == null) {
				throw new ArgumentException(string.Concat("One parameter needs to be ", expectedParameterName, " (", expectedType, ")"));
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString() {
			// Produces "Name(key=id)"; RequestId stays 0 until the framework assigns one before
			// sending.
			return string.Format("{0}({1}={2})", Name, ParameterName.RequestId, RequestId);
		}
	}
}
