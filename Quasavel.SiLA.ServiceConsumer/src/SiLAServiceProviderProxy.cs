using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    /// <summary>
    /// Represents a service provider
    /// </summary>
    internal sealed class SiLAServiceProviderProxy : ISiLAServiceProviderProxy
    {
        #region Private data members
        /// <summary>
        /// Set only by ParseWsdl; executing before then fails on null members.
        /// </summary>
        private object serviceInstance;
        private Dictionary<string, MethodInfo> commands;
        private readonly IWsdlToAssemblyGenerator wsdlToAssemblyGenerator;
        #endregion

        #region ISiLAServiceProviderProxy Members
        public string SiLANamespace { get; private set; }
        public IDictionary<string, MethodInfo> Commands { get { return this.commands; } }
        #endregion

        #region Private helper methods

        /// <summary>
        /// Asserts that the names of the parameters in the dictionary of named parameters
        /// match the names of the parameters in the parameter info from the SiLA methods.
        /// </summary>
        private void AssertCorrectParameterNames(IDictionary<string, object> namedParameters, ParameterInfo[] parameterFromMethod)
        {
            // Matches names in both directions: extra keys and missing keys both throw.
            var parameterNames = namedParameters.Select(parameter => parameter.Key);
            var parameterInfoNames = parameterFromMethod.Select(parameter => parameter.Name);
            var parameterNamesInDictionaryAndNotInParameterInfo = parameterNames.Except(parameterInfoNames);
            var parameterNamesInParameterInfoAndNotInDictionary = parameterInfoNames.Except(parameterNames);

            if (parameterNamesInDictionaryAndNotInParameterInfo.Any() ||
                parameterNamesInParameterInfoAndNotInDictionary.Any())
                throw new InvalidOperationException("The parameter names do not match the SiLA command parameter names");
        }

        /// <summary>
        /// Orders the named parameters so they match the order of the parameter info.
        /// </summary>
        private object[] GetOrderedParameters(IDictionary<string, object> namedParameters, ParameterInfo[] parametersFromMethod)
        {
            // The join follows the method's parameter order, so the array lines up by position
            // with the method signature.
            object[] orderedParameterValues = (
                                                  from parameter in parametersFromMethod
                                                  join kvp in namedParameters on parameter.Name equals kvp.Key
                                                  select kvp.Value).ToArray();

            return orderedParameterValues;
        }

        /// <summary>
        /// Executes the specified SiLA method.
        /// </summary>
        /// <param name="methodToInvoke">The SiLA method to invoke.</param>
        /// <param name="orderedParameterValues">The ordered parameter values to be passed to 
        /// the SiLA method.</param>
        private SiLAReturnValue Execute(MethodInfo methodToInvoke, object[] orderedParameterValues)
        {
            // Out parameter values are written back into this array by reflection invocation.
            var returnValue = SiLAReturnValue.CreateFrom(methodToInvoke.Invoke(this.serviceInstance, orderedParameterValues));

            if (returnValue == null) 
                throw new InvalidOperationException("No sync SiLAReturnValue received.");

            return returnValue;
        }

        /// <summary>
        /// Sets the out parameters from the return value of the SiLA method.
        /// </summary>
        /// <param name="namedParameters">The named parameters.</param>
        /// <param name="parametersFromMethod">The parameters from method.</param>
        /// <param name="orderedParameterValues">The ordered parameter values.</param>
        private void SetOutParameters(IDictionary<string, object> namedParameters, ParameterInfo[] parametersFromMethod, object[] orderedParameterValues)
        {
            // Indexes align because orderedParameterValues was built in method parameter order.
            for (int i = 0; i < parametersFromMethod.Length; i++)
            {
                var parameter = parametersFromMethod[i];
                // Only out parameters are copied back; input values in the dictionary are left as
                // passed.
                if (parameter.IsOut)
                    namedParameters[parameter.Name] = orderedParameterValues[i];
            }
        }



        #endregion

        #region Constructors
        /// <summary>
        /// Uses the default generator; the other constructor allows substituting one.
        /// </summary>
        public SiLAServiceProviderProxy()
        {
            this.wsdlToAssemblyGenerator = new WsdlToAssemblyGenerator();
        }
        public SiLAServiceProviderProxy(IWsdlToAssemblyGenerator wsdlToAssemblyGenerator)
        {
            this.wsdlToAssemblyGenerator = wsdlToAssemblyGenerator;
        }
        #endregion

        #region Public method

        /// <summary>
        /// Parses the WSDL located at base URI.
        /// </summary>
        public void ParseWsdl(Uri wsdlBaseUri)
        {
            // Try to find the WSDL and convert it into a proxy.
            this.wsdlToAssemblyGenerator.GenerateAssemblyFromWsdl(wsdlBaseUri);

            // Hook up the instance members.
            this.SetInstanceMembers();
        }

        /// <summary>
        /// Calls the specified method by reflection and passes the parameters.
        /// </summary>
        public SiLAReturnValue ExecuteCommand(string commandName, params object[] parameters)
        {
            // No name check here: an unknown command throws KeyNotFoundException, and parameter
            // count and order must already match the method.
            return SiLAReturnValue.CreateFrom (this.commands[commandName].Invoke(this.serviceInstance,parameters));                        
        }

        /// <summary>
        /// Calls the specified method by reflection and passes the parameters.
        /// </summary>
        public SiLAReturnValue ExecuteCommand(string commandName, IDictionary<string, object> namedParameters)
        {
            // Order matters: names are validated before ordering, because the join silently drops
            // unmatched names.
            var methodToInvoke = this.GetMethodToInvoke(commandName);
            var parameterFromMethod = methodToInvoke.GetParameters();
            this.AssertCorrectParameterNames(namedParameters, parameterFromMethod);
            var orderedParameterValues = this.GetOrderedParameters(namedParameters, parameterFromMethod);
            var returnValue = this.Execute(methodToInvoke, orderedParameterValues);
            // Must follow Execute, since out values exist only after invocation.
            this.SetOutParameters(namedParameters, parameterFromMethod, orderedParameterValues);
            return returnValue;
        }

        private MethodInfo GetMethodToInvoke(string commandName)
        {
            MethodInfo methodToInvoke;
            // Gives a clearer error than the dictionary indexer for unknown names.
            if (!this.commands.TryGetValue(commandName, out methodToInvoke))
                throw new InvalidOperationException(
                    string.Format("The command {0} is invalid", commandName));
            return methodToInvoke;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets the instance members with data from the proxied service provider.
        /// </summary>
        private void SetInstanceMembers()
        {
            // Read after generation, so these reflect the most recently parsed WSDL.
            this.serviceInstance = this.wsdlToAssemblyGenerator .ServiceInstance;
            this.commands = this.wsdlToAssemblyGenerator.ServiceMethods;
            this.SiLANamespace = this.wsdlToAssemblyGenerator.SiLANamespace;
        }

        #endregion
    }
}
