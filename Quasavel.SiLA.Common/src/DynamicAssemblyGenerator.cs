/*
 * Builds copies of this library's service types under another namespace by compiling C# source at
 * run time. GenerateTypes runs the steps in a fixed order: PrepareCode turns each embedded source
 * resource into code for the new namespaces, PrepareCodeOfAdditionalTypes appends the
 * configuration's extra sources, Generate compiles everything into one in-memory assembly, and
 * FillDictionary pairs each original type with the compiled type of the same simple name. The
 * targetNamespace field is state shared between calls: GenerateTypes sets it and AdaptNamespace
 * reads it, so both preparation steps depend on it being set first.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Quasavel.SiLA.Common.ServiceContracts;

namespace Quasavel.SiLA.Common
{
    public sealed class DynamicAssemblyGenerator : IDynamicAssemblyGenerator
    {
        private string targetNamespace;
        private DynamicAssemblyGeneratorConfiguration configuration;

        /// <summary>
        /// The seven built-in types whose compiled counterparts FillDictionary looks up; each must
        /// occur exactly once by simple name in the compiled assembly, or Single throws.
        /// </summary>
        private IEnumerable<Type> typesToGenerate = new[]
        {
            typeof (EventReceiverWrapper),
            typeof (ISiLAEventReceiver),
            typeof (CommandDescription),
            typeof (DeviceIdentification),
            typeof (State),
            typeof (Substate),
            typeof (SiLAReturnValue)
        };

        public DynamicAssemblyGenerator(DynamicAssemblyGeneratorConfiguration configuration = null)
        {
            // A null configuration is replaced by a default one whose collections start empty, so
            // only the embedded sources get compiled.
            if(configuration == null)
            {
                configuration = new DynamicAssemblyGeneratorConfiguration();
            }
            this.configuration = configuration;
        }

        /// <summary>
        /// Generates all classes of the SiLA.Common assembly in a new namespace.
        /// </summary>
        /// <param name="targetNamespace">The namespace the classes should be generated in.</param>
        /// <returns>A dictionary of type relations like { original_type : generated_type } where
        /// original_type is a type of the current assembly and generated_type is its generated copy.</returns>
        public IDictionary<Type, Type> GenerateTypes(string targetNamespace)
        {
            this.targetNamespace = targetNamespace;

            IList<string> code = PrepareCode();
            PrepareCodeOfAdditionalTypes(code);
            var assembly = Generate(code);
            return FillDictionary(assembly);
        }

        private IList<string> PrepareCode()
        {
            var code = new List<string>();

            // Reads every embedded source string for the current culture; the two true arguments
            // let the set be loaded if it isn't yet and fall back to parent cultures.
            var resources = SourceCode.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true);

            foreach (System.Collections.DictionaryEntry resource in resources)
            {
                var sourceCode = AdaptNamespace((string)resource.Value);
                // The namespace declaration gets the configuration's fixed C# namespace, which is
                // separate from targetNamespace, the literal that replaces the namespace constant.
                sourceCode = sourceCode.Replace("namespace Quasavel.SiLA.Common", "namespace " + configuration.CSharpTargetNamespace);
                code.Add(sourceCode);
            }

            return code;
        }

        private void PrepareCodeOfAdditionalTypes(IList<string> code)
        {
            string generatedCode;
            foreach (var typeDefinition in configuration.TypesToGenerate)
            {
                generatedCode = AdaptNamespace(typeDefinition.Value);

                // Each extra source gets the namespace literal first, then every CodeToReplace
                // pair in turn, so a later pair sees text changed by earlier ones; the embedded
                // sources never get these replacements.
                foreach (var codeReplaceKeyPair in configuration.CodeToReplace)
                {
                    generatedCode = generatedCode.Replace(codeReplaceKeyPair.Key, codeReplaceKeyPair.Value);
                }
                code.Add(generatedCode);
            }
        }

        private string AdaptNamespace(string sourcecode)
        {
            // Qualified uses ("Utils.Constants...") are shortened first, so both forms become the literal.
            return sourcecode.Replace("Utils.Constants.SILA_NAMESPACE", "Constants.SILA_NAMESPACE").Replace("Constants.SILA_NAMESPACE", "\"" + targetNamespace + "\"");
        }

        private Assembly Generate(IList<string> code)
        {
            var compiler = new Microsoft.CSharp.CSharpCodeProvider();
            var compilerParameters = new CompilerParameters();
            // Mono's compiler adds no default references, so System.dll is named as well.
            compilerParameters.ReferencedAssemblies.Add("System.dll");
            compilerParameters.ReferencedAssemblies.Add("System.Core.dll");
            compilerParameters.ReferencedAssemblies.Add("System.Runtime.Serialization.dll");
            compilerParameters.ReferencedAssemblies.Add("System.ServiceModel.dll");
            // This library's own assembly is referenced so the compiled sources can use its types.
            compilerParameters.ReferencedAssemblies.Add(typeof (SiLAReturnValue).Assembly.Location);
            
            foreach (var assemblyToBeReferenced in configuration.ReferencedAssemblies)
            {
                compilerParameters.ReferencedAssemblies.Add(assemblyToBeReferenced);
            }

            compilerParameters.GenerateExecutable = false;
            compilerParameters.GenerateInMemory = true;
            // With warnings treated as errors at level 4, any warning in the generated code fails
            // the build.
            compilerParameters.TreatWarningsAsErrors = true;
            compilerParameters.WarningLevel = 4;

            var results = compiler.CompileAssemblyFromSource(compilerParameters, code.ToArray());
            // Every entry is listed as its number and text, and InvalidOperationException is
            // thrown instead of returning an assembly.
            if (results.Errors.HasErrors)
            {
                var errors = new System.Text.StringBuilder();
                foreach (CompilerError err in results.Errors)
                {
                    errors.AppendLine(string.Format("Error ({0}): {1}", err.ErrorNumber, err.ErrorText));
                }
                throw new InvalidOperationException(errors.ToString());
            }

            return results.CompiledAssembly;
        }

        private IDictionary<Type, Type> FillDictionary(Assembly assembly)
        {
            IDictionary<Type, Type> typeRelations = new Dictionary<Type, Type>();
            var createdTypes = assembly.GetTypes();
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var type in typesToGenerate.Concat(configuration.TypesToGenerate.Select(kvp => kvp.Key)))
            {
                // Matching ignores namespaces, so a name found twice or not at all makes Single
                // throw; a configuration key that repeats a built-in type makes Add throw.
                typeRelations.Add(type, createdTypes.Single(t => t.Name == type.Name));
            }

            return typeRelations;
        }
    }
}
