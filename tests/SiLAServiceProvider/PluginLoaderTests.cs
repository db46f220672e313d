/*
 * Checks that the plug-in loader accepts well-formed command callbacks and rejects wrong ones, by
 * compiling a small plug-in assembly for each case at run time. CompilePlugin builds source for
 * one plug-in class P with a single method, using the given attribute arguments and signature. It
 * writes the result as a DLL in the temp folder and fails the test if compilation reports errors.
 * The theories then pass that path to PluginLoader.LoadPlugins. An accepted case must yield
 * exactly one extension method type, and a rejected case must throw the wrong-attribute-usage
 * exception.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Quasavel.SiLA.ServiceProvider;
using Quasavel.SiLAServiceProvider.Exceptions;
using Xunit;

namespace Quasavel.Tests.SiLAServiceProvider
{
    public class PluginLoaderTests
    {
        /// <summary> Compiles a plug-in DLL with one callback of the given attribute and signature. </summary>
        internal static string CompilePlugin(string attribute, string signature)
        {
            // A fresh GUID in the file name gives each theory row its own DLL, so rows never write
            // to the same file.
            string path = Path.Combine(Path.GetTempPath(), "plugin" + Guid.NewGuid().ToString("N") + ".dll");
            // The loader's own assembly is referenced so the generated source can use the plug-in
            // and callback attributes and the callback context types.
            var parameters = new CompilerParameters(new[] { "System.dll", typeof(PluginLoader).Assembly.Location }, path);
            string source = "using Quasavel.SiLA.ServiceProvider; [SiLAServiceProviderPluginClass] public class P { [SiLACommandCallback("
                            + attribute + ")] public void " + signature + " { } }";
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            // A compile error fails here, instead of showing up later as a misleading loader
            // exception.
            Assert.False(results.Errors.HasErrors);
            return path;
        }

        [Theory]
        [InlineData("CommandSet.optional, CallbackType.asynchronous", "ReadCode(AsyncCallbackSiLAContext silaContext)")]
        [InlineData("CommandSet.custom, CallbackType.asynchronous", "My_Read(AsyncCallbackSiLAContext silaContext, int count)")]
        public void LoadPluginsAcceptsWellFormedCallbacks(string attribute, string signature)
        {
            var pluginLoader = new PluginLoader();

            pluginLoader.LoadPlugins(CompilePlugin(attribute, signature));

            Assert.Single(pluginLoader.ExtensionMethodTypes);
        }

        /// <summary>
        /// The rows vary the context parameter's name, the method name, the context type, the
        /// callback type, and set IgnoreLockId, each against the accepted forms above.
        /// </summary>
        [Theory]
        [InlineData("CommandSet.optional, CallbackType.asynchronous", "ReadCode(AsyncCallbackSiLAContext context)")]
        [InlineData("CommandSet.optional, CallbackType.asynchronous", "Fly(AsyncCallbackSiLAContext silaContext)")]
        [InlineData("CommandSet.custom, CallbackType.asynchronous", "Reset(AsyncCallbackSiLAContext silaContext)")]
        [InlineData("CommandSet.custom, CallbackType.asynchronous", "My_Read(SyncCallbackSiLAContext silaContext)")]
        [InlineData("CommandSet.custom, CallbackType.synchronous", "My_Read(SyncCallbackSiLAContext silaContext)")]
        [InlineData("CommandSet.custom, CallbackType.asynchronous, IgnoreLockId = true", "My_Read(AsyncCallbackSiLAContext silaContext)")]
        public void LoadPluginsRejectsWrongCallbacks(string attribute, string signature)
        {
            string path = CompilePlugin(attribute, signature);

            Assert.Throws<SiLAPluginWrongAttributeUsageException>(() => new PluginLoader().LoadPlugins(path));
        }
    }
}
