/*
 * Declares one operation that maps types to types for a given target namespace.
 */
using System;
using System.Collections.Generic;

namespace Quasavel.SiLA.Common
{
    public interface IDynamicAssemblyGenerator
    {
        IDictionary<Type, Type> GenerateTypes(string targetNamespace);
    }
}
