using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using Xunit;

namespace Quasavel.Tests.Hosting
{
    /// <summary>
    /// Runs 011's Main on 006's plug-in, on a plug-in whose callback breaks the rules and without
    /// an argument.
    /// </summary>
    public class PluginCheckerTests
    {
        private const string BadPlugin = @"
            using Quasavel.SiLA.ServiceProvider;
            [SiLAServiceProviderPluginClass]
            public class BadPlugin
            {
                [SiLACommandCallback(CommandSet.custom, CallbackType.asynchronous)]
                public void Move(int steps) { }
            }";

        [Theory]
        [InlineData("reader", 0)]
        [InlineData("bad", -1)]
        [InlineData(null, -2)]
        public void Checker_ExitCode(string plugin, int expected)
        {
            string[] args = plugin == null ? new string[0]
                : new[] { plugin == "reader" ? typeof(Quasavel.TELLEZA.Sila.Drivers.RenbeTorPlugin).Assembly.Location : CompileBadPlugin() };
            MethodInfo main = Assembly.Load("SiLAServicePluginChecker")
                .GetType("SiLAServicePluginChecker.SiLAServiceProviderPluginChecker")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(expected, (int)main.Invoke(null, new object[] { args }));
        }

        private static string CompileBadPlugin()
        {
            string path = Path.Combine(Path.GetTempPath(), "BadPlugin-" + System.Guid.NewGuid().ToString("N") + ".dll");
            var parameters = new CompilerParameters(new[] { typeof(Quasavel.SiLA.ServiceProvider.PluginLoader).Assembly.Location }, path);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, BadPlugin);
            Assert.False(results.Errors.HasErrors);
            return path;
        }
    }
}
