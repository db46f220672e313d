using System;
using System.Collections.Generic;
using System.Reflection;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    /// <summary>
    /// Reflection proxy over a service generated from a WSDL.
    /// </summary>
    public interface ISiLAServiceProviderProxy
    {
        /// <summary>
        /// Namespace taken from the parsed service description.
        /// </summary>
        string SiLANamespace { get; }
        /// <summary>
        /// Gets the commands known by the SiLA Service.
        /// </summary>
        IDictionary<string, MethodInfo> Commands { get; }

        /// <summary>
        /// Generates a SiLA Service Provider Proxy from the specified wsdl base URI.
        /// </summary>
        void ParseWsdl(Uri wsdlBaseUri);

        /// <summary>
        /// Executes the specified SiLA command.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="parameters">The parameters.</param>
        SiLAReturnValue ExecuteCommand(string commandName, params object[] parameters);
        /// <summary>
        /// Executes the specified SiLA command.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="namedParameters">The named parameters.</param>
        SiLAReturnValue ExecuteCommand(string commandName, IDictionary<string, object> namedParameters);

    }
}
