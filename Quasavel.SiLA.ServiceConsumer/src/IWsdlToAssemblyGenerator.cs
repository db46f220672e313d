/*
 * Declares the internal generator that takes a WSDL base URI and produces a service instance, its
 * methods keyed by name, and the SiLA namespace. These are read after generation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Quasavel.SiLA.ServiceConsumer
{
    internal interface IWsdlToAssemblyGenerator
    {
        void GenerateAssemblyFromWsdl(Uri wsdlBaseUri);                
        object ServiceInstance { get; }
        Dictionary<string, MethodInfo> ServiceMethods { get; }
        string SiLANamespace { get; }
    }
}
