/*
 * Holds what DynamicAssemblyGenerator adds to a build: extra types keyed by the type they copy
 * with their C# source, assembly paths for the compiler, and text replacements used on the extra
 * sources only. The collections start empty and are filled in place through the getters, while the
 * C# namespace is fixed.
 */
using System;
using System.Collections.Generic;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.Common.ServiceHosting;

namespace Quasavel.SiLA.Common
{
    public sealed class DynamicAssemblyGeneratorConfiguration
    {
        public string CSharpTargetNamespace
        {
            get { return "Quasavel.SiLA.DynamicGenerated"; }
        }

        public IDictionary<Type, string> TypesToGenerate { get { return typesToGenerate; } }

        public IList<string> ReferencedAssemblies { get { return referencedAssemblies; } }

        public IDictionary<string, string> CodeToReplace { get { return codeToReplace; } }

        private IDictionary<Type, string> typesToGenerate = new Dictionary<Type, string>();
        private IList<string> referencedAssemblies = new List<string>();
        private IDictionary<string, string> codeToReplace = new Dictionary<string, string>();
    }
}
